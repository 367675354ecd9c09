// Stand-in for the host framework's DFIR Wire: a node on a diagram joining one source end to any
// number of sink ends (fan-out). Its input terminal is the source end; its outputs are the sinks.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Dfir
{
    public class Wire : Node
    {
        private Wire(Diagram parent)
            : base(parent)
        {
            CreateTerminal(Direction.Input);
        }

        private Wire(Diagram parent, Wire wireToCopy, NodeCopyInfo copyInfo)
            : base(parent, wireToCopy, copyInfo)
        {
            foreach (var terminal in wireToCopy.Terminals)
            {
                var mapped = terminal.ConnectedTerminal == null ? null : copyInfo.GetMappingFor(terminal.ConnectedTerminal);
                mapped?.ConnectTo(copyInfo.GetMappingFor(terminal));
            }
        }

        /// <summary>Makes an unconnected wire on <paramref name="diagram"/>.</summary>
        public static Wire Create(Diagram diagram) => new Wire(diagram);

        /// <summary>The wire end joined to the terminal that feeds the wire.</summary>
        public Terminal SourceTerminal => InputTerminals.FirstOrDefault();

        /// <summary>The wire ends joined to the terminals the wire feeds.</summary>
        public IEnumerable<Terminal> SinkTerminals => OutputTerminals;

        /// <summary>Adds a sink end.</summary>
        public Terminal CreateSinkTerminal() => CreateTerminal(Direction.Output);

        internal void RemoveEnd(Terminal end)
        {
            end.Disconnect();
            RemoveTerminal(end);
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitWire(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new Wire((Diagram)newParentNode, this, copyInfo);
    }
}
