// Stand-in for the host framework's CoercionNode: converts its input to the type of its output.
namespace NationalInstruments.Dfir
{
    public class CoercionNode : Node
    {
        private CoercionNode(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "input");
            CreateTerminal(Direction.Output, "output");
        }

        private CoercionNode(Diagram newParentDiagram, CoercionNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            Inplaceness = nodeToCopy.Inplaceness;
        }

        public static CoercionNode Create(Diagram parentDiagram) => new CoercionNode(parentDiagram);

        /// <summary>Whether the output may reuse the input's memory.</summary>
        public InplacenessKind Inplaceness { get; set; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitCoercionNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new CoercionNode((Diagram)newParentNode, this, copyInfo);
    }

    /// <summary>Whether a node's output may reuse its input's memory.</summary>
    public enum InplacenessKind
    {
        NotInplace,
        Inplace,
    }
}
