// Stand-in for the host framework's ReshapeArrayNode: gives an array new dimension sizes.
namespace NationalInstruments.Dfir
{
    public class ReshapeArrayNode : Node
    {
        private ReshapeArrayNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "array");
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Input, "dimension size " + i);
            }
            CreateTerminal(Direction.Output, "output array");
        }

        private ReshapeArrayNode(Diagram newParentDiagram, ReshapeArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node with <paramref name="count"/> dimension size terminals.</summary>
        public static ReshapeArrayNode Create(Diagram parentDiagram, int count) => new ReshapeArrayNode(parentDiagram, count);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitReshapeArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ReshapeArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
