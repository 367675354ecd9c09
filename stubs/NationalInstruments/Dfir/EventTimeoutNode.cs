// Stand-in for the host framework's EventTimeoutNode: the border node taking an event structure's timeout (outer input).
namespace NationalInstruments.Dfir
{
    public class EventTimeoutNode : BorderNode
    {
        private EventTimeoutNode(Structure newParentStructure, EventTimeoutNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitEventTimeout(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new EventTimeoutNode((Structure)newParentNode, this, copyInfo);
    }
}
