// Stand-in for the host framework's FeedbackInputNode: the input end of a feedback node; its value comes
// out of the paired output node on the next run.
namespace NationalInstruments.Dfir
{
    public class FeedbackInputNode : Node
    {
        private FeedbackInputNode(Diagram parentDiagram, InitStyle initStyle)
            : base(parentDiagram)
        {
            InitStyle = initStyle;
            CreateTerminal(Direction.Input, "value");
            OutputNode = new FeedbackOutputNode(parentDiagram);
        }

        private FeedbackInputNode(Diagram newParentDiagram, FeedbackInputNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            InitStyle = nodeToCopy.InitStyle;
            OutputNode = (FeedbackOutputNode)copyInfo.GetMappingFor(nodeToCopy.OutputNode) ?? (FeedbackOutputNode)nodeToCopy.OutputNode.Copy(newParentDiagram, copyInfo);
        }

        /// <summary>A feedback node: the input node, with its output node made on the same diagram.</summary>
        public static FeedbackInputNode Create(Diagram parentDiagram, InitStyle initStyle) => new FeedbackInputNode(parentDiagram, initStyle);

        public InitStyle InitStyle { get; set; }

        public FeedbackOutputNode OutputNode { get; }

        public Terminal InputTerminal => Terminals[0];

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitFeedbackInputNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new FeedbackInputNode((Diagram)newParentNode, this, copyInfo);
    }
}
