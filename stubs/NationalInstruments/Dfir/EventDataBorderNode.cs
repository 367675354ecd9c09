// Stand-in for the host framework's EventDataBorderNode: the border node giving an event case the data of its event (inner outputs).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class EventDataBorderNode : BorderNode
    {
        private EventDataBorderNode(Structure parentStructure)
            : base(parentStructure)
        {
            Direction = Direction.Output;
            CreateStandardTerminals(Direction.Output, 0, 1, NIType.Unset);
        }

        private EventDataBorderNode(Structure newParentStructure, EventDataBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public static EventDataBorderNode Create(Structure parentStructure) => new EventDataBorderNode(parentStructure);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitEventDataBorderNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new EventDataBorderNode((Structure)newParentNode, this, copyInfo);
    }
}
