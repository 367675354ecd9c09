// Stand-in for the host framework's BuildClusterNode: bundles its inputs, in order, into a cluster.
using System.Linq;

namespace NationalInstruments.Dfir
{
    public class BuildClusterNode : Node
    {
        private BuildClusterNode(Diagram parentDiagram, int numberOfInputs)
            : base(parentDiagram)
        {
            for (int i = 0; i < numberOfInputs; i++)
            {
                CreateTerminal(Direction.Input);
            }
            CreateTerminal(Direction.Output, "Cluster");
        }

        private BuildClusterNode(Diagram newParentDiagram, BuildClusterNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static BuildClusterNode Create(Diagram parentDiagram, int numberOfInputs) => new BuildClusterNode(parentDiagram, numberOfInputs);

        public Terminal ClusterOutTerminal => OutputTerminals.First();

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitBuildClusterNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new BuildClusterNode((Diagram)newParentNode, this, copyInfo);
    }
}
