// Stand-in for the host framework's BuildArrayNode: builds an array from its inputs (elements, or arrays
// to concatenate).
namespace NationalInstruments.Dfir
{
    public class BuildArrayNode : Node
    {
        private BuildArrayNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Input, "element " + i);
            }
            CreateTerminal(Direction.Output, "appended array");
        }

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

        /// <summary>Makes the node with <paramref name="count"/> input terminals.</summary>
        public static BuildArrayNode Create(Diagram parentDiagram, int count) => new BuildArrayNode(parentDiagram, count);

        public ConcatenateInputsModeResult ConcatenateInputsMode { get; set; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitBuildArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new BuildArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
