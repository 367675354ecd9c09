// Stand-in for the host framework's EventFilterBorderNode: the border node of a filter event case taking the event data to pass on (inner inputs).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class EventFilterBorderNode : BorderNode
    {
        private EventFilterBorderNode(Structure parentStructure)
            : base(parentStructure)
        {
            Direction = Direction.Input;
            CreateStandardTerminals(Direction.Input, 0, 1, NIType.Unset);
        }

        private EventFilterBorderNode(Structure newParentStructure, EventFilterBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public static EventFilterBorderNode Create(Structure parentStructure) => new EventFilterBorderNode(parentStructure);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitEventFilterBorderNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new EventFilterBorderNode((Structure)newParentNode, this, copyInfo);
    }
}
