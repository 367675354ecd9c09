// Stand-in for the host framework's DFIR CaseStructure: runs one of its diagrams, chosen by its selector.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class CaseStructure : Structure
    {
        private CaseStructure(Diagram parentDiagram, int caseCount)
            : base(parentDiagram, caseCount)
        {
            Selector = new CaseSelector(this);
        }

        private CaseStructure(Diagram newParentDiagram, CaseStructure nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static CaseStructure Create(Diagram parentDiagram, int caseCount) => new CaseStructure(parentDiagram, caseCount);

        public CaseSelector Selector { get; internal set; }

        /// <summary>Whether string selector values match regardless of case.</summary>
        public bool IgnoreUpperLowercase { get; set; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitCaseStructure(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitCaseStructureAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var copy = new CaseStructure((Diagram)newParentNode, this, copyInfo);
            copy.CloneDiagrams(this, copyInfo);
            copy.CloneBorderNodes(this, copyInfo);
            copy.CopyContents(this, copyInfo);
            return copy;
        }
    }
}
