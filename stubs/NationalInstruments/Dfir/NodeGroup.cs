// Stand-in for the host framework's NodeGroup: a set of nodes moved or copied together.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Dfir
{
    public class NodeGroup
    {
        private readonly List<Node> _nodes = new List<Node>();
        private List<Terminal> _recordedPerimeter;

        public void AddNode(Node node)
        {
            if (!_nodes.Contains(node))
            {
                _nodes.Add(node);
            }
        }

        public IEnumerable<Node> Nodes => _nodes;

        public bool Contains(Node node) => _nodes.Contains(node);

        /// <summary>
        /// Terminals of the group's nodes connected to terminals of nodes outside the group; once the group
        /// was moved (<see cref="Diagram.DisconnectAndMove"/>), the ones that were connected before the move.
        /// </summary>
        public IEnumerable<Terminal> PerimeterTerminals =>
            _recordedPerimeter ?? _nodes.SelectMany(n => n.Terminals).Where(t => t.IsConnected && !Contains(t.ConnectedTerminal.ParentNode)).ToList();

        internal void RecordPerimeter() => _recordedPerimeter = PerimeterTerminals.ToList();
    }
}
