// Stand-in for the host framework's SquarePrimitive: the Square primitive (in:X, out:XSquared).
namespace NationalInstruments.Dfir
{
    public class SquarePrimitive : Primitive
    {
        private SquarePrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1119, "Square", "in:X", "out:XSquared")
        {
        }

        private SquarePrimitive(Diagram newParentDiagram, SquarePrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static SquarePrimitive Create(Diagram parentDiagram) => new SquarePrimitive(parentDiagram);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new SquarePrimitive((Diagram)newParentNode, this, copyInfo);
    }
}
