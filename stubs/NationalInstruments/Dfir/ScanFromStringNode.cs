// Stand-in for the host framework's ScanFromStringNode: scans values from a string.
namespace NationalInstruments.Dfir
{
    public class ScanFromStringNode : Node
    {
        private ScanFromStringNode(Diagram newParentDiagram, ScanFromStringNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitScanFromStringNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ScanFromStringNode((Diagram)newParentNode, this, copyInfo);
    }
}
