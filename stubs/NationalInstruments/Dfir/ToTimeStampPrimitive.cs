// Stand-in for the host framework's ToTimeStampPrimitive: the To Time Stamp primitive (in:Number, out:TimeStamp).
namespace NationalInstruments.Dfir
{
    public class ToTimeStampPrimitive : Primitive
    {
        private ToTimeStampPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1124, "To Time Stamp", "in:Number", "out:TimeStamp")
        {
        }

        private ToTimeStampPrimitive(Diagram newParentDiagram, ToTimeStampPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static ToTimeStampPrimitive Create(Diagram parentDiagram) => new ToTimeStampPrimitive(parentDiagram);

        public Terminal NumberTerminal => Named("Number");

        public Terminal TimeStampTerminal => Named("TimeStamp");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ToTimeStampPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}
