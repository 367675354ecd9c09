// Stand-in for the host framework's DebugPoint: a probe/breakpoint node attached to wires, one terminal per attachment.
namespace NationalInstruments.Dfir
{
    public class DebugPoint : Node
    {
        private DebugPoint(Diagram parentDiagram)
            : base(parentDiagram)
        {
        }

        private DebugPoint(Diagram newParentDiagram, DebugPoint nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static DebugPoint Create(Diagram parentDiagram) => new DebugPoint(parentDiagram);

        /// <summary>Whether the debug point stands for its whole diagram (a breakpoint on the diagram).</summary>
        public bool IsForDiagram { get; set; }

        /// <summary>Drops the attachment terminal <paramref name="terminal"/>.</summary>
        public void RemoveConnection(Terminal terminal)
        {
            terminal.Disconnect();
            RemoveTerminal(terminal);
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDebugPoint(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DebugPoint((Diagram)newParentNode, this, copyInfo);
    }
}
