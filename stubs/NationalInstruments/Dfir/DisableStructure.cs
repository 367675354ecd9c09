// Stand-in for the host framework's DisableStructure: a structure of which only the active frame runs.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class DisableStructure : Structure
    {
        private DisableStructure(Diagram newParentDiagram, DisableStructure nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            ActiveFrameIndex = nodeToCopy.ActiveFrameIndex;
        }

        /// <summary>The index of the frame that runs.</summary>
        public int ActiveFrameIndex { get; set; }

        /// <summary>The frame that runs.</summary>
        public DisableStructureFrame ActiveFrame => new DisableStructureFrame(ActiveFrameIndex, Diagrams[ActiveFrameIndex]);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDisableStructure(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitDisableStructureAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var copy = new DisableStructure((Diagram)newParentNode, this, copyInfo);
            copy.CloneDiagrams(this, copyInfo);
            copy.CloneBorderNodes(this, copyInfo);
            copy.CopyContents(this, copyInfo);
            return copy;
        }
    }

    /// <summary>A frame of a disable structure: its index and diagram.</summary>
    public class DisableStructureFrame
    {
        public DisableStructureFrame(int frameIndex, Diagram diagram)
        {
            FrameIndex = frameIndex;
            Diagram = diagram;
        }

        public int FrameIndex { get; }

        public Diagram Diagram { get; }
    }
}
