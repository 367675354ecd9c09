// Stand-in for the host framework's helpers of the target type check: which nodes and terminals a target checks
// for types it cannot compile, and the error for terminals whose type is not formed (unset).
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Dfir
{
    public static class InvalidTypeCheckExtensions
    {
        public static readonly MessageDescriptor ImproperlyFormedType = new MessageDescriptor("DfirErrors", "ImproperlyFormedType");

        /// <summary>Nodes other than structures and their border nodes get their terminal types checked.</summary>
        public static bool IsCandidateNodeForInvalidTypeCheck(this Node node) => !(node is Structure) && !(node is BorderNode);

        /// <summary>A terminal of a candidate node is checked when it belongs to the node.</summary>
        public static bool IsCandidateNodeAndTerminalForInvalidTypeCheck(this Node node, Terminal terminal) =>
            node.IsCandidateNodeForInvalidTypeCheck() && terminal.ParentNode == node;

        /// <summary>Sets an error on a terminal whose type is unset; returns whether it did.</summary>
        public static bool CheckAsCandidateAndSetErrorForImproperlyFormedTypes(this Node node, Terminal terminal)
        {
            if (!terminal.DataType.IsUnset())
            {
                return false;
            }
            terminal.SetDfirMessage(new DfirMessage(MessageSeverity.Error, BuiltInMessageCategory.Semantic, ImproperlyFormedType));
            return true;
        }
    }
}
