// Stand-in for the host framework's EventDataBorderNode: the border node giving an event case the data of its event (inner outputs).
namespace NationalInstruments.Dfir
{
    public class EventDataBorderNode : BorderNode
    {
        private EventDataBorderNode(Structure newParentStructure, EventDataBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitEventDataBorderNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new EventDataBorderNode((Structure)newParentNode, this, copyInfo);
    }
}
