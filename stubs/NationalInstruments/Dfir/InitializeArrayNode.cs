// Stand-in for the host framework's InitializeArrayNode: makes an array of one element repeated (one size input per dimension).
namespace NationalInstruments.Dfir
{
    public class InitializeArrayNode : Node
    {
        private InitializeArrayNode(Diagram newParentDiagram, InitializeArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitInitializeArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new InitializeArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
