// Stand-in for the host framework's RegisterForEvents: registers for events of its event source inputs.
// Inputs: the event registration refnum and error in, then one per event source.
using System.Collections.Generic;

namespace NationalInstruments.Dfir
{
    public class RegisterForEvents : Node
    {
        private readonly List<RegisterForEventsEventSource> _eventSources = new List<RegisterForEventsEventSource>();

        private RegisterForEvents(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "event registration refnum");
            CreateTerminal(Direction.Input, "error in");
            CreateTerminal(Direction.Output, "event registration refnum out");
            CreateTerminal(Direction.Output, "error out");
        }

        private RegisterForEvents(Diagram newParentDiagram, RegisterForEvents nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            foreach (var source in nodeToCopy._eventSources)
            {
                _eventSources.Add(new RegisterForEventsEventSource(copyInfo.GetMappingFor(source.EventSource), source.SelectedEventName));
            }
        }

        public static RegisterForEvents Create(Diagram parentDiagram) => new RegisterForEvents(parentDiagram);

        /// <summary>The index of the first event source terminal.</summary>
        public int FirstEventTerminalIndex => 2;

        public IEnumerable<RegisterForEventsEventSource> EventSources => _eventSources;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitRegisterForEvents(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new RegisterForEvents((Diagram)newParentNode, this, copyInfo);
    }

    /// <summary>An event source input of a register for events node and the event chosen on it.</summary>
    public class RegisterForEventsEventSource
    {
        public RegisterForEventsEventSource(Terminal eventSource, string selectedEventName)
        {
            EventSource = eventSource;
            SelectedEventName = selectedEventName;
        }

        public Terminal EventSource { get; }

        public string SelectedEventName { get; }
    }
}
