// Stand-in for the host framework's LoopCondition: the border node of a while loop taking its stop condition (inner Boolean input).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class LoopCondition : BorderNode
    {
        internal LoopCondition(WhileLoop loop, LoopConditionType mode)
            : base(loop)
        {
            Direction = Direction.Output;
            LoopConditionMode = mode;
            AddInnerTerminal(loop.Diagram, Direction.Input, PFTypes.Boolean, "condition");
        }

        private LoopCondition(Structure newParent, LoopCondition nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
            LoopConditionMode = nodeToCopy.LoopConditionMode;
        }

        public LoopConditionType LoopConditionMode { get; set; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitLoopCondition(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var copy = new LoopCondition((Structure)newParentNode, this, copyInfo);
            ((WhileLoop)newParentNode).LoopCondition = copy;
            return copy;
        }
    }
}
