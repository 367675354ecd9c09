// Stand-in for the host framework's InterleaveArrayNode: interleaves its input arrays.
namespace NationalInstruments.Dfir
{
    public class InterleaveArrayNode : Node
    {
        private InterleaveArrayNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Input, "array " + i);
            }
            CreateTerminal(Direction.Output, "interleaved array");
        }

        private InterleaveArrayNode(Diagram newParentDiagram, InterleaveArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node with <paramref name="count"/> array terminals.</summary>
        public static InterleaveArrayNode Create(Diagram parentDiagram, int count) => new InterleaveArrayNode(parentDiagram, count);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitInterleaveArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new InterleaveArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
