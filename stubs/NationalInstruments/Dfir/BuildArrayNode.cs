// Stand-in for the host framework's BuildArrayNode: builds an array from its inputs (elements, or arrays
// to concatenate).
namespace NationalInstruments.Dfir
{
    public class BuildArrayNode : Node
    {
        private BuildArrayNode(Diagram newParentDiagram, BuildArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            ConcatenateInputsMode = nodeToCopy.ConcatenateInputsMode;
        }

        /// <summary>Whether the inputs are concatenated (arrays) rather than built (elements).</summary>
        public enum ConcatenateInputsModeResult
        {
            False,
            True,
            Mixed,
        }

        public ConcatenateInputsModeResult ConcatenateInputsMode { get; set; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitBuildArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new BuildArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
