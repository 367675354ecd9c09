// Stand-in for the host framework's InterleaveArrayNode: interleaves its input arrays.
namespace NationalInstruments.Dfir
{
    public class InterleaveArrayNode : Node
    {
        private InterleaveArrayNode(Diagram newParentDiagram, InterleaveArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitInterleaveArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new InterleaveArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
