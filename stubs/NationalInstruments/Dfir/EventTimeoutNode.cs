// Stand-in for the host framework's EventTimeoutNode: the border node taking an event structure's timeout (outer input).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class EventTimeoutNode : BorderNode
    {
        private EventTimeoutNode(Structure parentStructure)
            : base(parentStructure)
        {
            Direction = Direction.Input;
            CreateStandardTerminals(Direction.Input, 1, 0, NIType.Unset);
        }

        private EventTimeoutNode(Structure newParentStructure, EventTimeoutNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public static EventTimeoutNode Create(Structure parentStructure) => new EventTimeoutNode(parentStructure);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitEventTimeout(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new EventTimeoutNode((Structure)newParentNode, this, copyInfo);
    }
}
