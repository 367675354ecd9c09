// Stand-in for the host framework's CallChain: gives the names of the VIs on the call chain.
namespace NationalInstruments.Dfir
{
    public class CallChain : Node
    {
        private CallChain(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Output, "call chain");
        }

        private CallChain(Diagram newParentDiagram, CallChain nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static CallChain Create(Diagram parentDiagram) => new CallChain(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitCallChain(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new CallChain((Diagram)newParentNode, this, copyInfo);
    }
}
