// Stand-in for the host framework's FeedbackInitNode: the border node on a loop that initializes a feedback node inside it (outer input).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class FeedbackInitNode : BorderNode
    {
        private FeedbackInitNode(Loop parentStructure)
            : base(parentStructure)
        {
            Direction = Direction.Input;
            CreateStandardTerminals(Direction.Input, 1, 0, NIType.Unset);
        }

        private FeedbackInitNode(Structure newParentStructure, FeedbackInitNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public static FeedbackInitNode Create(Loop parentStructure) => new FeedbackInitNode(parentStructure);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitFeedbackInitNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new FeedbackInitNode((Structure)newParentNode, this, copyInfo);
    }
}
