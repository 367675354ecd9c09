// Stand-in for the host framework's NegatePrimitive: the Negate primitive (in:X, out:MinusX).
namespace NationalInstruments.Dfir
{
    public class NegatePrimitive : Primitive
    {
        private NegatePrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1118, "Negate", "in:X", "out:MinusX")
        {
        }

        private NegatePrimitive(Diagram newParentDiagram, NegatePrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static NegatePrimitive Create(Diagram parentDiagram) => new NegatePrimitive(parentDiagram);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new NegatePrimitive((Diagram)newParentNode, this, copyInfo);
    }
}
