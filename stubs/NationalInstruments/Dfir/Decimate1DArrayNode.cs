// Stand-in for the host framework's Decimate1DArrayNode: splits an array into its even, odd, ... elements.
namespace NationalInstruments.Dfir
{
    public class Decimate1DArrayNode : Node
    {
        private Decimate1DArrayNode(Diagram newParentDiagram, Decimate1DArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDecimate1DArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new Decimate1DArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
