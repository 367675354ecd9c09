// Stand-in for the host framework's FeedbackOutputNode: the output end of a feedback node, with its initializer input.
namespace NationalInstruments.Dfir
{
    public class FeedbackOutputNode : Node
    {
        internal FeedbackOutputNode(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "init");
            CreateTerminal(Direction.Output, "value");
        }

        private FeedbackOutputNode(Diagram newParentDiagram, FeedbackOutputNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public Terminal InitTerminal => Terminals[0];

        public Terminal OutputTerminal => Terminals[1];

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitFeedbackOutputNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new FeedbackOutputNode((Diagram)newParentNode, this, copyInfo);
    }
}
