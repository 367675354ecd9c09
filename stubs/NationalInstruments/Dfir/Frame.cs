// Stand-in for the host framework's DFIR Frame: a structure with one diagram, optionally holding the code
// of a VI procedure other than its run (reserve, unreserve, abort).
using System.Threading.Tasks;
namespace NationalInstruments.Dfir
{
    public class Frame : Structure
    {
        private Frame(Diagram parentDiagram)
            : base(parentDiagram, 1)
        {
        }

        private Frame(Diagram newParentDiagram, Frame frameToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, frameToCopy, copyInfo)
        {
            CodeProcedure = frameToCopy.CodeProcedure;
        }

        public static Frame Create(Diagram parentDiagram) => new Frame(parentDiagram);

        public CodeProcedure CodeProcedure { get; set; }

        public CodeProcedure GetCodeProcedure() => CodeProcedure;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitFrame(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitFrameAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var frame = new Frame((Diagram)newParentNode, this, copyInfo);
            frame.CloneDiagrams(this, copyInfo);
            frame.CloneBorderNodes(this, copyInfo);
            frame.CopyContents(this, copyInfo);
            return frame;
        }
    }
}
