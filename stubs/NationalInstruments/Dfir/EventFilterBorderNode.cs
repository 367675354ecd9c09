// Stand-in for the host framework's EventFilterBorderNode: the border node of a filter event case taking the event data to pass on (inner inputs).
namespace NationalInstruments.Dfir
{
    public class EventFilterBorderNode : BorderNode
    {
        private EventFilterBorderNode(Structure newParentStructure, EventFilterBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitEventFilterBorderNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new EventFilterBorderNode((Structure)newParentNode, this, copyInfo);
    }
}
