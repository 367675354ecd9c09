// Stand-in for the host framework's BuildClusterArrayNode: bundles each input into a cluster and builds an array of them.
namespace NationalInstruments.Dfir
{
    public class BuildClusterArrayNode : Node
    {
        private BuildClusterArrayNode(Diagram newParentDiagram, BuildClusterArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitBuildClusterArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new BuildClusterArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
