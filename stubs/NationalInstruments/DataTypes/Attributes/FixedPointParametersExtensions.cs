// Stand-in for the host framework's fixed-point parameter attribute of nodes and roots.
using NationalInstruments.Dfir;

namespace NationalInstruments.DataTypes.Attributes
{
    public static class FixedPointParametersExtensions
    {
        private static readonly AttributeDescriptor _descriptor = new AttributeDescriptor("FixedPointParameters", true);

        /// <summary>Whether the node (or root) carries its own fixed-point parameters.</summary>
        public static bool HasFixedPointParametersAttribute(this Node node) =>
            node.DfirRoot.HasNamedBaseAttributeToken(_descriptor) && node.GetAttribute(node.DfirRoot.GetNamedSparseAttributeToken<FixedPointParameters>(_descriptor)) != null;

        /// <summary>The node's own parameters, else those of its root, else the defaults.</summary>
        public static FixedPointParameters GetFixedPointParameters(this Node node)
        {
            if (node.HasFixedPointParametersAttribute())
            {
                return node.GetAttribute(node.DfirRoot.GetNamedSparseAttributeToken<FixedPointParameters>(_descriptor));
            }
            return node is DfirRoot ? new FixedPointParameters() : node.DfirRoot.GetFixedPointParameters();
        }

        public static void SetFixedPointParameters(this Node node, FixedPointParameters parameters) =>
            node.SetAttribute(node.DfirRoot.GetOrCreateNamedSparseAttributeToken<FixedPointParameters>(_descriptor), parameters);
    }
}
