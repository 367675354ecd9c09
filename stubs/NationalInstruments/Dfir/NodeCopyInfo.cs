// Stand-in for the host framework's NodeCopyInfo: maps original nodes, diagrams and terminals to their copies.
using System.Collections.Generic;

namespace NationalInstruments.Dfir
{
    public class NodeCopyInfo
    {
        private readonly Dictionary<object, object> _map = new Dictionary<object, object>();

        public void AddMapping(Node original, Node copy) => _map[original] = copy;

        public void AddMapping(Terminal original, Terminal copy) => _map[original] = copy;

        /// <summary>The copy of <paramref name="original"/>, or null when it was not copied.</summary>
        public Node GetMappingFor(Node original) => original != null && _map.TryGetValue(original, out var copy) ? (Node)copy : null;

        /// <summary>The copy of <paramref name="original"/>, or null when it was not copied.</summary>
        public Terminal GetMappingFor(Terminal original) => original != null && _map.TryGetValue(original, out var copy) ? (Terminal)copy : null;
    }
}
