// Stand-in for the host framework's RightDynamicEventRegistrationNode: the right end of an event structure's dynamic registration (inner input, outer output).
namespace NationalInstruments.Dfir
{
    public class RightDynamicEventRegistrationNode : BorderNode
    {
        private RightDynamicEventRegistrationNode(Structure newParentStructure, RightDynamicEventRegistrationNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitRightDynamicEventRegistration(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new RightDynamicEventRegistrationNode((Structure)newParentNode, this, copyInfo);
    }
}
