// Stand-in for the host framework's UnregisterForEvents: ends an event registration.
namespace NationalInstruments.Dfir
{
    public class UnregisterForEvents : Node
    {
        private UnregisterForEvents(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "event registration refnum");
            CreateTerminal(Direction.Input, "error in");
            CreateTerminal(Direction.Output, "error out");
        }

        private UnregisterForEvents(Diagram newParentDiagram, UnregisterForEvents nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static UnregisterForEvents Create(Diagram parentDiagram) => new UnregisterForEvents(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitUnregisterForEvents(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new UnregisterForEvents((Diagram)newParentNode, this, copyInfo);
    }
}
