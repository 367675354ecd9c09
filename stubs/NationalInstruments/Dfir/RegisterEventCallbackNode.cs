// Stand-in for the host framework's RegisterEventCallbackNode: registers a callback VI for events of
// refnums. Per chunk: an event source refnum input and its chosen event.
using System.Collections.Generic;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class RegisterEventCallbackNode : Node
    {
        private readonly List<RegisterEventCallbackChunkInfo> _chunks = new List<RegisterEventCallbackChunkInfo>();

        private RegisterEventCallbackNode(Diagram parentDiagram)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "event callback refnum");
            CreateTerminal(Direction.Input, "error in");
            CreateTerminal(Direction.Output, "event callback refnum out");
            CreateTerminal(Direction.Output, "error out");
        }

        private RegisterEventCallbackNode(Diagram newParentDiagram, RegisterEventCallbackNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            foreach (var chunk in nodeToCopy._chunks)
            {
                _chunks.Add(new RegisterEventCallbackChunkInfo(copyInfo.GetMappingFor(chunk.EventSourceTerminal), chunk.SelectedEvent, chunk.LockPanelUntilHandlerFinish));
            }
        }

        public static RegisterEventCallbackNode Create(Diagram parentDiagram) => new RegisterEventCallbackNode(parentDiagram);

        public int NumberOfChunks => _chunks.Count;

        public IEnumerable<RegisterEventCallbackChunkInfo> RegisterEventCallbackChunkInfoList => _chunks;

        /// <summary>The type of the event source refnum of chunk <paramref name="chunkIndex"/>.</summary>
        public NIType GetEventSourceRefTerminalDataType(int chunkIndex) => _chunks[chunkIndex].EventSourceTerminal.DataType;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitRegisterEventCallback(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new RegisterEventCallbackNode((Diagram)newParentNode, this, copyInfo);
    }

    /// <summary>A chunk of a register event callback node.</summary>
    public class RegisterEventCallbackChunkInfo
    {
        public RegisterEventCallbackChunkInfo(Terminal eventSourceTerminal, NIType selectedEvent, bool lockPanelUntilHandlerFinish)
        {
            EventSourceTerminal = eventSourceTerminal;
            SelectedEvent = selectedEvent;
            LockPanelUntilHandlerFinish = lockPanelUntilHandlerFinish;
        }

        public Terminal EventSourceTerminal { get; }

        public NIType SelectedEvent { get; }

        public bool LockPanelUntilHandlerFinish { get; }
    }
}
