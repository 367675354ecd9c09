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
            Delay = nodeToCopy.Delay;
            InitBorderNode = (FeedbackInitNode)copyInfo.GetMappingFor(nodeToCopy.InitBorderNode);
            OutputNode = (FeedbackOutputNode)copyInfo.GetMappingFor(nodeToCopy.OutputNode) ?? (FeedbackOutputNode)nodeToCopy.OutputNode.Copy(newParentDiagram, copyInfo);
        }

        /// <summary>A feedback node: the input node, with its output node made on the same diagram.</summary>
        public static FeedbackInputNode Create(Diagram parentDiagram, InitStyle initStyle) => new FeedbackInputNode(parentDiagram, initStyle);

        public InitStyle InitStyle { get; set; }

        public FeedbackOutputNode OutputNode { get; }

        /// <summary>The number of runs a value takes from input to output.</summary>
        public int Delay { get; set; } = 1;

        /// <summary>The loop border node that initializes this feedback node (with <see cref="InitStyle.Feedback"/>), or null.</summary>
        public FeedbackInitNode InitBorderNode { get; set; }

        /// <summary>The enable input, or null when the node has none.</summary>
        public Terminal EnableTerminal => GetInputTerminalByName("enable");

        public Terminal InputTerminal => Terminals[0];

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitFeedbackInputNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new FeedbackInputNode((Diagram)newParentNode, this, copyInfo);
    }
}
