// Stand-in for the host framework's BuildClusterArrayNode: bundles each input into a cluster and builds an array of them.
namespace NationalInstruments.Dfir
{
    public class BuildClusterArrayNode : Node
    {
        private BuildClusterArrayNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Input, "component " + i);
            }
            CreateTerminal(Direction.Output, "array");
        }

        private BuildClusterArrayNode(Diagram newParentDiagram, BuildClusterArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node with <paramref name="count"/> component terminals.</summary>
        public static BuildClusterArrayNode Create(Diagram parentDiagram, int count) => new BuildClusterArrayNode(parentDiagram, count);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitBuildClusterArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new BuildClusterArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
