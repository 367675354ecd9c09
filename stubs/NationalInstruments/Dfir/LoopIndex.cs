// Stand-in for the host framework's LoopIndex: the border node giving a loop's iteration count on its diagram (one inner output).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class LoopIndex : BorderNode
    {
        private LoopIndex(Loop parentStructure)
            : base(parentStructure)
        {
            Direction = Direction.Output;
            CreateStandardTerminals(Direction.Output, 0, 1, NIType.Unset);
        }

        private LoopIndex(Structure newParentStructure, LoopIndex nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public static LoopIndex Create(Loop parentStructure) => new LoopIndex(parentStructure);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitLoopIndex(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new LoopIndex((Structure)newParentNode, this, copyInfo);
    }
}
