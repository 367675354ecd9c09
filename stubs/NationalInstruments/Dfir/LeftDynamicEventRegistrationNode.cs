// Stand-in for the host framework's LeftDynamicEventRegistrationNode: the left end of an event
// structure's dynamic registration (outer input, inner output), with the registered events' type.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class LeftDynamicEventRegistrationNode : BorderNode
    {
        private LeftDynamicEventRegistrationNode(Structure newParentStructure, LeftDynamicEventRegistrationNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
            DynamicEventType = nodeToCopy.DynamicEventType;
        }

        /// <summary>The type of the event registration: a cluster of the registered events.</summary>
        public NIType DynamicEventType { get; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitLeftDynamicEventRegistration(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new LeftDynamicEventRegistrationNode((Structure)newParentNode, this, copyInfo);
    }
}
