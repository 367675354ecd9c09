// Stand-in for the host framework's Decimate1DArrayNode: splits an array into its even, odd, ... elements.
namespace NationalInstruments.Dfir
{
    public class Decimate1DArrayNode : Node
    {
        private Decimate1DArrayNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "array");
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Output, "elements " + i);
            }
        }

        private Decimate1DArrayNode(Diagram newParentDiagram, Decimate1DArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node with <paramref name="count"/> elements terminals.</summary>
        public static Decimate1DArrayNode Create(Diagram parentDiagram, int count) => new Decimate1DArrayNode(parentDiagram, count);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDecimate1DArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new Decimate1DArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
