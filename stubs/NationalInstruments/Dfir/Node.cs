// Stand-in for the host framework's DFIR Node: an element of the dataflow graph with terminals,
// a parent (diagram, structure or root), copying, removal and visiting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public abstract class Node
    {
        private readonly List<Terminal> _terminals = new List<Terminal>();
        private readonly List<Node> _orderUpstream = new List<Node>();
        private readonly List<Node> _orderDownstream = new List<Node>();

        /// <summary>Makes a node and adds it to <paramref name="parentNode"/> (a diagram, or a structure for border nodes).</summary>
        protected Node(Node parentNode)
        {
            ParentNode = parentNode;
            SourceModelIds = new SourceModelIdCollection();
            var root = parentNode?.DfirRoot;
            UniqueId = root?.NextUniqueId() ?? 0;
            parentNode?.AdoptChild(this);
        }

        /// <summary>Makes a copy of <paramref name="nodeToCopy"/> in <paramref name="newParentNode"/>, copying its terminals and recording both in <paramref name="copyInfo"/>.</summary>
        protected Node(Node newParentNode, Node nodeToCopy, NodeCopyInfo copyInfo)
            : this(newParentNode)
        {
            SourceModelIds = new SourceModelIdCollection(nodeToCopy.SourceModelIds);
            copyInfo.AddMapping(nodeToCopy, this);
            foreach (var terminal in nodeToCopy.OwnTerminals)
            {
                var diagram = terminal.OwningDiagram == nodeToCopy.ParentDiagram
                    ? ParentDiagram
                    : copyInfo.GetMappingFor(terminal.OwningDiagram) as Diagram ?? ParentDiagram;
                var copy = AddTerminal(new Terminal(this, terminal.Direction, terminal.DataType, terminal.Name, diagram));
                copy.Usage = terminal.Usage;
                copy.SourceModelIds = new SourceModelIdCollection(terminal.SourceModelIds);
                copy.IsInnerTerminal = terminal.IsInnerTerminal;
                copyInfo.AddMapping(terminal, copy);
            }
        }

        /// <summary>The node that holds this one.</summary>
        public Node ParentNode { get; internal set; }

        /// <summary>The diagram this node sits on (for border nodes, the diagram of their structure).</summary>
        public virtual Diagram ParentDiagram => ParentNode as Diagram;

        /// <summary>The root of the graph.</summary>
        public DfirRoot DfirRoot => this as DfirRoot ?? ParentNode?.DfirRoot;

        /// <summary>Id unique within the root; template lookups find nodes by it.</summary>
        public int UniqueId { get; set; }

        /// <summary>The terminals this node owns.</summary>
        internal IList<Terminal> OwnTerminals => _terminals;

        public virtual IList<Terminal> Terminals => _terminals.AsReadOnly();

        /// <summary>The terminals that belong to the node itself.</summary>
        public IList<Terminal> OwnedTerminals => Terminals;

        public IList<Terminal> InputTerminals => Terminals.Where(t => t.Direction == Direction.Input).ToList().AsReadOnly();

        public IList<Terminal> OutputTerminals => Terminals.Where(t => t.Direction == Direction.Output).ToList().AsReadOnly();

        public SourceModelIdCollection SourceModelIds { get; internal set; }

        public string SourceModelIdentifierString => SourceModelIds.ToString();

        /// <summary>Whether the node has a breakpoint set on it.</summary>
        public bool HardBreakpoint { get; set; }

        public IEnumerable<Node> OrderUpstreamNodes => _orderUpstream;

        public IEnumerable<Node> OrderDownstreamNodes => _orderDownstream;

        public virtual bool IsYielding => false;
        public virtual bool CausesRuntimeSideEffects => false;
        public virtual bool CausesDfirRootInvariantSideEffects => false;
        public virtual bool ReliesOnRuntimeState => false;
        public virtual bool ReliesOnDfirRootInvariantState => false;

        /// <summary>Called when a child node is made with this node as parent.</summary>
        internal virtual void AdoptChild(Node child)
        {
        }

        /// <summary>Called when a child node leaves this node.</summary>
        internal virtual void ReleaseChild(Node child)
        {
        }

        #region Terminals

        internal Terminal AddTerminal(Terminal terminal)
        {
            _terminals.Add(terminal);
            return terminal;
        }

        internal void RemoveTerminal(Terminal terminal)
        {
            _terminals.Remove(terminal);
        }

        public Terminal CreateTerminal(Direction direction) => CreateTerminal(direction, NIType.Unset, null);

        public Terminal CreateTerminal(Direction direction, string name) => CreateTerminal(direction, NIType.Unset, name);

        public Terminal CreateTerminal(Direction direction, NIType dataType) => CreateTerminal(direction, dataType, null);

        public Terminal CreateTerminal(Direction direction, NIType dataType, string name) =>
            AddTerminal(new Terminal(this, direction, dataType, name, ParentDiagram));

        public Terminal GetTerminalByName(string name) => Terminals.FirstOrDefault(t => t.Name == name);

        public Terminal GetInputTerminalByName(string name) => InputTerminals.FirstOrDefault(t => t.Name == name);

        public Terminal GetOutputTerminalByName(string name) => OutputTerminals.FirstOrDefault(t => t.Name == name);

        #endregion

        /// <summary>Moves the (unconnected) node onto <paramref name="diagram"/>.</summary>
        public void MoveTo(Diagram diagram)
        {
            ParentNode?.ReleaseChild(this);
            ParentNode = diagram;
            diagram.AdoptChild(this);
            foreach (var terminal in OwnTerminals.Where(t => !t.IsInnerTerminal))
            {
                terminal.OwningDiagram = diagram;
            }
        }

        #region Removing

        /// <summary>Takes the node out of its parent; its terminals are disconnected.</summary>
        public virtual void RemoveFromGraph()
        {
            foreach (var terminal in Terminals.ToList())
            {
                terminal.Disconnect();
            }
            foreach (var other in _orderUpstream.ToList())
            {
                other._orderDownstream.Remove(this);
            }
            foreach (var other in _orderDownstream.ToList())
            {
                other._orderUpstream.Remove(this);
            }
            _orderUpstream.Clear();
            _orderDownstream.Clear();
            ParentNode?.ReleaseChild(this);
            ParentNode = null;
        }

        /// <summary>Takes the node out of its parent and removes the wire branches joined to it; a wire left without source or sinks goes too.</summary>
        public void RemoveFromGraphWithUnwire()
        {
            foreach (var terminal in Terminals.ToList())
            {
                WiringHelpers.UnwireJustTheBranch(terminal);
            }
            RemoveFromGraph();
        }

        #endregion

        #region Order connections

        public static void CreateOrderConnection(Node upstream, Node downstream)
        {
            if (!upstream._orderDownstream.Contains(downstream))
            {
                upstream._orderDownstream.Add(downstream);
                downstream._orderUpstream.Add(upstream);
            }
        }

        #endregion

        #region Copying

        /// <summary>Copies this node into <paramref name="newParentNode"/>.</summary>
        public Node Copy(Node newParentNode, NodeCopyInfo copyInfo) => CopyNodeInto(newParentNode, copyInfo);

        protected abstract Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo);

        #endregion

        #region Attributes

        public T GetAttribute<T>(AttributeToken<T> token) => token.GetAttribute(this);

        public void SetAttribute<T>(AttributeToken<T> token, T value) => token.SetAttribute(this, value);

        #endregion

        #region Source model ids

        public void MergeSourceModelIds(Node other) => SourceModelIds.MergeWithInsertingAfter(other.SourceModelIds);

        public void SetSourceModelId(SourceModelIdCollection ids) => SourceModelIds = new SourceModelIdCollection(ids);

        public void SetSourceModelIdsForNodeAndTerminals(SourceModelIdCollection ids)
        {
            SetSourceModelId(ids);
            foreach (var terminal in Terminals)
            {
                terminal.SetSourceModelId(ids);
            }
        }

        #endregion

        /// <summary>Same node class, same terminals (direction and type) in the same order.</summary>
        public virtual bool IsFunctionallyEquivalentTo(Node compareAgainst)
        {
            if (compareAgainst == null || compareAgainst.GetType() != GetType() || compareAgainst.Terminals.Count != Terminals.Count)
            {
                return false;
            }
            return Terminals.Zip(compareAgainst.Terminals, (a, b) => a.Direction == b.Direction && a.DataType == b.DataType).All(x => x);
        }

        public virtual void AcceptVisitor(INodeVisitor visitor) => visitor.VisitNode(this);

        public virtual Task AcceptVisitorAsync(INodeVisitor visitor)
        {
            AcceptVisitor(visitor);
            return Task.FromResult(0);
        }

        public override string ToString() => GetType().Name + "#" + UniqueId;
    }
}
