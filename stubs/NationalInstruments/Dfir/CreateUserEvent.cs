// Stand-in for the host framework's CreateUserEvent: makes a user event of the type of its input.
namespace NationalInstruments.Dfir
{
    public class CreateUserEvent : Node
    {
        private CreateUserEvent(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "user event data type");
            CreateTerminal(Direction.Input, "error in");
            CreateTerminal(Direction.Output, "user event out");
            CreateTerminal(Direction.Output, "error out");
        }

        private CreateUserEvent(Diagram newParentDiagram, CreateUserEvent nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node.</summary>
        public static CreateUserEvent Create(Diagram parentDiagram) => new CreateUserEvent(parentDiagram);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitCreateUserEvent(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new CreateUserEvent((Diagram)newParentNode, this, copyInfo);
    }
}
