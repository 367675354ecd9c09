// Stand-in for the host framework's ReshapeArrayNode: gives an array new dimension sizes.
namespace NationalInstruments.Dfir
{
    public class ReshapeArrayNode : Node
    {
        private ReshapeArrayNode(Diagram newParentDiagram, ReshapeArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitReshapeArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ReshapeArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
