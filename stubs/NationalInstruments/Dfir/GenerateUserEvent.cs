// Stand-in for the host framework's GenerateUserEvent: sends data to a user event.
namespace NationalInstruments.Dfir
{
    public class GenerateUserEvent : Node
    {
        private GenerateUserEvent(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "user event");
            CreateTerminal(Direction.Input, "event data");
            CreateTerminal(Direction.Input, "error in");
            CreateTerminal(Direction.Output, "user event out");
            CreateTerminal(Direction.Output, "error out");
        }

        private GenerateUserEvent(Diagram newParentDiagram, GenerateUserEvent nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static GenerateUserEvent Create(Diagram parentDiagram) => new GenerateUserEvent(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitGenerateUserEvent(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new GenerateUserEvent((Diagram)newParentNode, this, copyInfo);
    }
}
