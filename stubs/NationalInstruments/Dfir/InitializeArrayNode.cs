// Stand-in for the host framework's InitializeArrayNode: makes an array of one element repeated (one size input per dimension).
namespace NationalInstruments.Dfir
{
    public class InitializeArrayNode : Node
    {
        private InitializeArrayNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "element");
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Input, "dimension size " + i);
            }
            CreateTerminal(Direction.Output, "initialized array");
        }

        private InitializeArrayNode(Diagram newParentDiagram, InitializeArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node with <paramref name="count"/> dimension size terminals.</summary>
        public static InitializeArrayNode Create(Diagram parentDiagram, int count) => new InitializeArrayNode(parentDiagram, count);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitInitializeArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new InitializeArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
