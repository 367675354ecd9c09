// Stand-in for the host framework's DFIR Terminal: a connection point of a node with a direction, a
// data type and at most one connection (to a wire end, or directly to another terminal).
using System;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class Terminal
    {
        internal Terminal(Node parentNode, Direction direction, NIType dataType, string name, Diagram owningDiagram)
        {
            ParentNode = parentNode;
            Direction = direction;
            DataType = dataType;
            Name = name;
            OwningDiagram = owningDiagram;
            SourceModelIds = new SourceModelIdCollection();
            UniqueId = parentNode.DfirRoot?.NextUniqueId() ?? 0;
        }

        /// <summary>Tests whether a terminal is connected.</summary>
        public static readonly Func<Terminal, bool> IsConnectedPredicate = t => t.IsConnected;

        public Node ParentNode { get; }

        /// <summary>The diagram the terminal sits on (a border node's inner terminals sit on the structure's diagrams).</summary>
        public Diagram OwningDiagram { get; internal set; }

        /// <summary>Whether this is a border node terminal on an inner diagram.</summary>
        public bool IsInnerTerminal { get; internal set; }

        public Direction Direction { get; set; }

        public NIType DataType { get; set; }

        public string Name { get; set; }

        public TerminalUsage Usage { get; set; }

        public int UniqueId { get; }

        public int Index => ParentNode.OwnTerminals.IndexOf(this);

        public bool IsInput => Direction == Direction.Input;

        public bool IsOutput => Direction == Direction.Output;

        /// <summary>The terminal at the other end of this terminal's connection (usually a wire end).</summary>
        public Terminal ConnectedTerminal { get; private set; }

        public bool IsConnected => ConnectedTerminal != null;

        public SourceModelIdCollection SourceModelIds { get; internal set; }

        public string SourceModelIdentifierString => SourceModelIds.ToString();

        /// <summary>Connects this terminal to <paramref name="other"/>, first dropping the connections both had.</summary>
        public void ConnectTo(Terminal other)
        {
            Verifier.VerifyArgumentIsNotNull(other, nameof(other));
            if (ConnectedTerminal == other)
            {
                return;
            }
            Disconnect();
            other.Disconnect();
            ConnectedTerminal = other;
            other.ConnectedTerminal = this;
        }

        /// <summary>Drops this terminal's connection (the other end is left unconnected).</summary>
        public void Disconnect()
        {
            if (ConnectedTerminal != null)
            {
                ConnectedTerminal.ConnectedTerminal = null;
                ConnectedTerminal = null;
            }
        }

        /// <summary>The node terminal that feeds this one, looking through a wire; null when unconnected.</summary>
        public Terminal GetImmediateSourceTerminal()
        {
            var connected = ConnectedTerminal;
            if (connected?.ParentNode is Wire wire)
            {
                return wire.SourceTerminal?.ConnectedTerminal;
            }
            return connected;
        }

        public void SetSourceModelId(SourceModelIdCollection ids) => SourceModelIds = new SourceModelIdCollection(ids);

        public void MergeSourceModelIds(Node node) => SourceModelIds.MergeWithInsertingAfter(node.SourceModelIds);

        public override string ToString() => string.Format("{0}.{1}({2} {3})", ParentNode, Name ?? Index.ToString(), Direction, DataType);
    }
}
