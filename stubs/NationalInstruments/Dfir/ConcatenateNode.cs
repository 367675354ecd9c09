// Stand-in for the host framework's ConcatenateNode: concatenates its input strings.
namespace NationalInstruments.Dfir
{
    public class ConcatenateNode : Node
    {
        private ConcatenateNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Input, "string " + i);
            }
            CreateTerminal(Direction.Output, "concatenated string");
        }

        private ConcatenateNode(Diagram newParentDiagram, ConcatenateNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node with <paramref name="count"/> string terminals.</summary>
        public static ConcatenateNode Create(Diagram parentDiagram, int count) => new ConcatenateNode(parentDiagram, count);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitConcatenateNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ConcatenateNode((Diagram)newParentNode, this, copyInfo);
    }
}
