// Stand-in for the host framework's ArrayIndexNode: indexes an array (array and index in, element out).
namespace NationalInstruments.Dfir
{
    public class ArrayIndexNode : Node
    {
        private ArrayIndexNode(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "array");
            CreateTerminal(Direction.Input, "index");
            CreateTerminal(Direction.Output, "element");
        }

        private ArrayIndexNode(Diagram newParentDiagram, ArrayIndexNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static ArrayIndexNode Create(Diagram parentDiagram) => new ArrayIndexNode(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitArrayIndexNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ArrayIndexNode((Diagram)newParentNode, this, copyInfo);
    }
}
