// Stand-in for the host framework's DFIR Loop: a structure with one diagram that repeats.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class Loop : Structure
    {
        protected Loop(Diagram parentDiagram)
            : base(parentDiagram, 1)
        {
        }

        protected Loop(Diagram newParentDiagram, Loop loopToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, loopToCopy, copyInfo)
        {
        }

        /// <summary>The stop condition, or null when the loop has none.</summary>
        public LoopCondition LoopCondition { get; internal set; }

        public static Loop Create(Diagram parentDiagram) => new Loop(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitLoop(this);

        public override System.Threading.Tasks.Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitLoopAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var loop = new Loop((Diagram)newParentNode, this, copyInfo);
            loop.CloneDiagrams(this, copyInfo);
            loop.CloneBorderNodes(this, copyInfo);
            loop.CopyContents(this, copyInfo);
            return loop;
        }
    }
}
