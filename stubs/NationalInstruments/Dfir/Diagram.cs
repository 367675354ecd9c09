// Stand-in for the host framework's DFIR Diagram: a node holding the nodes (and wires) of one
// diagram, the block diagram of a root or a subdiagram of a structure.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class Diagram : Node
    {
        private readonly List<Node> _nodes = new List<Node>();

        internal Diagram(Node parent)
            : base(parent)
        {
        }

        internal Diagram(Node parent, Diagram diagramToCopy, NodeCopyInfo copyInfo)
            : base(parent, diagramToCopy, copyInfo)
        {
        }

        public override Diagram ParentDiagram => null;

        /// <summary>The nodes on this diagram, wires included (not the nodes inside its structures).</summary>
        public IList<Node> Nodes => _nodes.AsReadOnly();

        internal override void AdoptChild(Node child)
        {
            if (!_nodes.Contains(child))
            {
                _nodes.Add(child);
            }
        }

        internal override void ReleaseChild(Node child)
        {
            _nodes.Remove(child);
        }

        /// <summary>
        /// Moves the nodes of <paramref name="group"/> onto this diagram. Connections from group nodes to
        /// terminals outside the group are cut and recorded (group terminal to outside terminal), and order
        /// connections to outside nodes are dropped and recorded.
        /// </summary>
        public void DisconnectAndMove(NodeGroup group, IDictionary<Terminal, Terminal> disconnectedTerminals, ISet<OrderConnection> orderConnections)
        {
            group.RecordPerimeter();
            foreach (var terminal in group.PerimeterTerminals)
            {
                disconnectedTerminals[terminal] = terminal.ConnectedTerminal;
                terminal.Disconnect();
            }
            foreach (var node in group.Nodes)
            {
                foreach (var up in node.OrderUpstreamNodes.Where(n => !group.Contains(n)).ToList())
                {
                    orderConnections.Add(new OrderConnection(up, node));
                }
                foreach (var down in node.OrderDownstreamNodes.Where(n => !group.Contains(n)).ToList())
                {
                    orderConnections.Add(new OrderConnection(node, down));
                }
                node.ParentNode?.ReleaseChild(node);
                node.ParentNode = this;
                AdoptChild(node);
                foreach (var terminal in node.OwnTerminals.Where(t => !t.IsInnerTerminal))
                {
                    terminal.OwningDiagram = this;
                }
                if (node is Structure structure)
                {
                    foreach (var terminal in structure.BorderNodes.SelectMany(b => b.OwnTerminals).Where(t => !t.IsInnerTerminal))
                    {
                        terminal.OwningDiagram = this;
                    }
                }
            }
        }

        /// <summary>Gives every terminal on this diagram and below the type <paramref name="type"/>.</summary>
        public void SetAllDataTypes(NIType type)
        {
            foreach (var node in this.GetAllNodes())
            {
                foreach (var terminal in node.Terminals)
                {
                    terminal.DataType = type;
                }
            }
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDiagram(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitDiagramAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new Diagram(newParentNode, this, copyInfo);
    }
}
