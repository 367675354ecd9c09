// Stand-in for the host framework's BorderNodeDecompositionHelpers: marks nodes made from decomposed border nodes.
namespace NationalInstruments.Dfir
{
    public static class BorderNodeDecompositionHelpers
    {
        private static readonly AttributeDescriptor _descriptor = new AttributeDescriptor("PartOfDecomposedBorderNode", true);

        public static void MarkAsPartOfDecomposedBorderNode(Node node) =>
            node.SetAttribute(node.DfirRoot.GetOrCreateNamedSparseAttributeToken<bool>(_descriptor), true);
    }
}
