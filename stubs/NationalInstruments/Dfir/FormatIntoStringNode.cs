// Stand-in for the host framework's FormatIntoStringNode: formats its inputs into a string.
namespace NationalInstruments.Dfir
{
    public class FormatIntoStringNode : Node
    {
        private FormatIntoStringNode(Diagram newParentDiagram, FormatIntoStringNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitFormatIntoStringNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new FormatIntoStringNode((Diagram)newParentNode, this, copyInfo);
    }
}
