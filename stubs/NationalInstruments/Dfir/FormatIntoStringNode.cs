// Stand-in for the host framework's FormatIntoStringNode: formats its inputs into a string.
namespace NationalInstruments.Dfir
{
    public class FormatIntoStringNode : Node
    {
        private FormatIntoStringNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "format string");
            CreateTerminal(Direction.Input, "initial string");
            CreateTerminal(Direction.Input, "error in");
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Input, "input " + i);
            }
            CreateTerminal(Direction.Output, "resulting string");
            CreateTerminal(Direction.Output, "error out");
        }

        private FormatIntoStringNode(Diagram newParentDiagram, FormatIntoStringNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node with <paramref name="count"/> input terminals.</summary>
        public static FormatIntoStringNode Create(Diagram parentDiagram, int count) => new FormatIntoStringNode(parentDiagram, count);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitFormatIntoStringNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new FormatIntoStringNode((Diagram)newParentNode, this, copyInfo);
    }
}
