// Stand-in for the host framework's DFIR ForLoop: a loop that runs once per element of its indexing input tunnels.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class ForLoop : Loop
    {
        private ForLoop(Diagram parentDiagram)
            : base(parentDiagram)
        {
        }

        private ForLoop(Diagram newParentDiagram, ForLoop loopToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, loopToCopy, copyInfo)
        {
        }

        public static new ForLoop Create(Diagram parentDiagram) => new ForLoop(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitForLoop(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitForLoopAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var loop = new ForLoop((Diagram)newParentNode, this, copyInfo);
            loop.CloneDiagrams(this, copyInfo);
            loop.CloneBorderNodes(this, copyInfo);
            loop.CopyContents(this, copyInfo);
            return loop;
        }
    }
}
