// Stand-in for the host framework's PropertyNodeInterfaceHelpers: shared logic of property nodes.
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public static class PropertyNodeInterfaceHelpers
    {
        /// <summary>Index of the first property item terminal: after instance in and instance out.</summary>
        public static int PropertyItemsTerminalOffset(this IPropertyNode node) =>
            (node.HasInstanceInTerminal ? 1 : 0) + (node.HasInstanceOutTerminal ? 1 : 0);

        /// <summary>Reading a property gives an output terminal, writing one takes an input.</summary>
        public static Direction GetPropertyItemDirectionFromAction(NIFieldAccessPolicies action) =>
            (action & NIFieldAccessPolicies.Write) != 0 ? Direction.Input : Direction.Output;

        /// <summary>The union of the actions of the node's property items.</summary>
        public static NIFieldAccessPolicies ComputeAction(this IPropertyNode node) =>
            node.PropertyItems.Aggregate(NIFieldAccessPolicies.Default, (all, item) => all | item.Action);

        /// <summary>Same instance type and the same property items (path, action, type) in the same order.</summary>
        public static bool PropertyNodeInterfaceFieldsFunctionallyEquivalent(this IPropertyNode node, IPropertyNode other) =>
            node.InstanceDataType == other.InstanceDataType &&
            node.PropertyItems.Count() == other.PropertyItems.Count() &&
            node.PropertyItems.Zip(other.PropertyItems, (a, b) =>
                a.Property.Path.Equals(b.Property.Path) && a.Action == b.Action && a.Terminal.DataType == b.Terminal.DataType).All(x => x);
    }
}
