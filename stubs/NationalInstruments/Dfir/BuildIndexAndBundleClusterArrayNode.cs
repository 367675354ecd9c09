// Stand-in for the host framework's BuildIndexAndBundleClusterArrayNode: indexes its input arrays together and bundles each set of elements into a cluster of an array.
namespace NationalInstruments.Dfir
{
    public class BuildIndexAndBundleClusterArrayNode : Node
    {
        private BuildIndexAndBundleClusterArrayNode(Diagram newParentDiagram, BuildIndexAndBundleClusterArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitBuildIndexAndBundleClusterArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new BuildIndexAndBundleClusterArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
