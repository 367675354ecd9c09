// Stand-in for the host framework's InPlaceElementStructure: operates on data in place through pairs of
// read and write posers on its border.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class InPlaceElementStructure : Structure
    {
        private InPlaceElementStructure(Diagram parentDiagram)
            : base(parentDiagram, 1)
        {
        }

        private InPlaceElementStructure(Diagram newParentDiagram, InPlaceElementStructure nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static InPlaceElementStructure Create(Diagram parentDiagram) => new InPlaceElementStructure(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitInPlaceElementStructure(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitInPlaceElementStructureAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var copy = new InPlaceElementStructure((Diagram)newParentNode, this, copyInfo);
            copy.CloneDiagrams(this, copyInfo);
            copy.CloneBorderNodes(this, copyInfo);
            copy.CopyContents(this, copyInfo);
            return copy;
        }
    }
}
