// Stand-in for the host framework's SquareRootPrimitive: the Square Root primitive (in:X, out:SqrtX).
namespace NationalInstruments.Dfir
{
    public class SquareRootPrimitive : Primitive
    {
        private SquareRootPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1120, "Square Root", "in:X", "out:SqrtX")
        {
        }

        private SquareRootPrimitive(Diagram newParentDiagram, SquareRootPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static SquareRootPrimitive Create(Diagram parentDiagram) => new SquareRootPrimitive(parentDiagram);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new SquareRootPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}
