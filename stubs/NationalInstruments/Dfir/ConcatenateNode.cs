// Stand-in for the host framework's ConcatenateNode: concatenates its input strings.
namespace NationalInstruments.Dfir
{
    public class ConcatenateNode : Node
    {
        private ConcatenateNode(Diagram newParentDiagram, ConcatenateNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitConcatenateNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ConcatenateNode((Diagram)newParentNode, this, copyInfo);
    }
}
