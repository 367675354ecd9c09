// Stand-in for the host framework's DFIR WhileLoop: a loop that runs until its condition says stop.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class WhileLoop : Loop
    {
        private WhileLoop(Diagram parentDiagram)
            : base(parentDiagram)
        {
        }

        private WhileLoop(Diagram newParentDiagram, WhileLoop loopToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, loopToCopy, copyInfo)
        {
        }

        public static WhileLoop Create(Diagram parentDiagram) => new WhileLoop(parentDiagram);

        public LoopCondition CreateLoopCondition(LoopConditionType mode)
        {
            LoopCondition = new LoopCondition(this, mode);
            return LoopCondition;
        }

        internal override void ReleaseChild(Node child)
        {
            if (child == LoopCondition)
            {
                LoopCondition = null;
            }
            base.ReleaseChild(child);
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitWhileLoop(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitWhileLoopAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var loop = new WhileLoop((Diagram)newParentNode, this, copyInfo);
            loop.CloneDiagrams(this, copyInfo);
            loop.CloneBorderNodes(this, copyInfo);
            loop.CopyContents(this, copyInfo);
            return loop;
        }
    }
}
