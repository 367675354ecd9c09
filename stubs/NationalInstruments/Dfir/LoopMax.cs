// Stand-in for the host framework's LoopMax: the border node taking a For loop's count (outer input, inner output).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class LoopMax : BorderNode
    {
        private LoopMax(Loop parentStructure)
            : base(parentStructure)
        {
            Direction = Direction.Input;
            CreateStandardTerminals(Direction.Input, 1, 1, NIType.Unset);
        }

        private LoopMax(Structure newParentStructure, LoopMax nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public static LoopMax Create(Loop parentStructure) => new LoopMax(parentStructure);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitLoopMax(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new LoopMax((Structure)newParentNode, this, copyInfo);
    }
}
