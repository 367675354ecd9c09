// Stand-in for the host framework's ArraySubsetNode: takes a part of an array.
namespace NationalInstruments.Dfir
{
    public class ArraySubsetNode : Node
    {
        private ArraySubsetNode(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "array");
            CreateTerminal(Direction.Input, "index");
            CreateTerminal(Direction.Input, "length");
            CreateTerminal(Direction.Output, "subarray");
        }

        private ArraySubsetNode(Diagram newParentDiagram, ArraySubsetNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static ArraySubsetNode Create(Diagram parentDiagram) => new ArraySubsetNode(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitArraySubsetNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ArraySubsetNode((Diagram)newParentNode, this, copyInfo);
    }
}
