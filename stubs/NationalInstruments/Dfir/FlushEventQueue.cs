// Stand-in for the host framework's FlushEventQueue: discards the events queued for an event registration.
namespace NationalInstruments.Dfir
{
    public class FlushEventQueue : Node
    {
        private FlushEventQueue(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "event registration refnum");
            CreateTerminal(Direction.Input, "error in");
            CreateTerminal(Direction.Output, "event registration refnum out");
            CreateTerminal(Direction.Output, "error out");
        }

        private FlushEventQueue(Diagram newParentDiagram, FlushEventQueue nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static FlushEventQueue Create(Diagram parentDiagram) => new FlushEventQueue(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitFlushEventQueue(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new FlushEventQueue((Diagram)newParentNode, this, copyInfo);
    }
}
