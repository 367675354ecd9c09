// Stand-in for the host framework's InsertIntoArrayNode: inserts an element or subarray into an array.
namespace NationalInstruments.Dfir
{
    public class InsertIntoArrayNode : Node
    {
        private InsertIntoArrayNode(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "array");
            CreateTerminal(Direction.Input, "index");
            CreateTerminal(Direction.Input, "new element/subarray");
            CreateTerminal(Direction.Output, "output array");
        }

        private InsertIntoArrayNode(Diagram newParentDiagram, InsertIntoArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static InsertIntoArrayNode Create(Diagram parentDiagram) => new InsertIntoArrayNode(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitInsertIntoArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new InsertIntoArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
