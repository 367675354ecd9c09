// Stand-in for the host framework's ToFixedPointPrimitive: the To Fixed-Point primitive (in:Number, out:FixedPoint, out:Overflow).
namespace NationalInstruments.Dfir
{
    public class ToFixedPointPrimitive : Primitive
    {
        private ToFixedPointPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1123, "To Fixed-Point", "in:Number", "out:FixedPoint", "out:Overflow")
        {
        }

        private ToFixedPointPrimitive(Diagram newParentDiagram, ToFixedPointPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static ToFixedPointPrimitive Create(Diagram parentDiagram) => new ToFixedPointPrimitive(parentDiagram);

        public Terminal NumberTerminal => Named("Number");

        public Terminal FixedPointTerminal => Named("FixedPoint");

        public Terminal OverflowTerminal => Named("Overflow");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ToFixedPointPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}
