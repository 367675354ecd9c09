// Stand-in for the host framework's DeleteFromArrayNode: deletes a part of an array.
namespace NationalInstruments.Dfir
{
    public class DeleteFromArrayNode : Node
    {
        private DeleteFromArrayNode(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "array");
            CreateTerminal(Direction.Input, "length");
            CreateTerminal(Direction.Input, "index");
            CreateTerminal(Direction.Output, "array w/ subset deleted");
            CreateTerminal(Direction.Output, "deleted portion");
        }

        private DeleteFromArrayNode(Diagram newParentDiagram, DeleteFromArrayNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static DeleteFromArrayNode Create(Diagram parentDiagram) => new DeleteFromArrayNode(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDeleteFromArrayNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DeleteFromArrayNode((Diagram)newParentNode, this, copyInfo);
    }
}
