// Stand-in for the host framework's BuildIndexAndBundleClusterArrayNode: indexes its input arrays together and bundles each set of elements into a cluster of an array.
namespace NationalInstruments.Dfir
{
    public class BuildIndexAndBundleClusterArrayNode : Node
    {
        private BuildIndexAndBundleClusterArrayNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Input, "array " + i);
            }
            CreateTerminal(Direction.Output, "array of clusters");
        }

        private BuildIndexAndBundleClusterArrayNode(Diagram newParentDiagram, BuildIndexAndBundleClusterArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node with <paramref name="count"/> array terminals.</summary>
        public static BuildIndexAndBundleClusterArrayNode Create(Diagram parentDiagram, int count) => new BuildIndexAndBundleClusterArrayNode(parentDiagram, count);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitBuildIndexAndBundleClusterArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new BuildIndexAndBundleClusterArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
