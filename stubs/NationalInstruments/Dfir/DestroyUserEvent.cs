// Stand-in for the host framework's DestroyUserEvent: releases a user event.
namespace NationalInstruments.Dfir
{
    public class DestroyUserEvent : Node
    {
        private DestroyUserEvent(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "user event");
            CreateTerminal(Direction.Input, "error in");
            CreateTerminal(Direction.Output, "error out");
        }

        private DestroyUserEvent(Diagram newParentDiagram, DestroyUserEvent nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static DestroyUserEvent Create(Diagram parentDiagram) => new DestroyUserEvent(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDestroyUserEvent(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DestroyUserEvent((Diagram)newParentNode, this, copyInfo);
    }
}
