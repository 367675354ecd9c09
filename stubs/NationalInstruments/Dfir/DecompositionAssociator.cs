// Stand-in for the host framework's DecompositionAssociator: moves the connections of a node being
// decomposed onto the nodes replacing it, and passes its source model ids on to them.
using System.Collections.Generic;

namespace NationalInstruments.Dfir
{
    public class DecompositionAssociator
    {
        private readonly Dictionary<Terminal, Terminal> _sources = new Dictionary<Terminal, Terminal>();

        public static DecompositionAssociator Create() => new DecompositionAssociator();

        /// <summary>
        /// Gives <paramref name="newTerminal"/> the connection of <paramref name="oldTerminal"/>. For an input
        /// the new terminal is wired to the same source (so several new inputs can share one old input's
        /// source) and the old branch is removed; for an output the wire moves to the new terminal.
        /// </summary>
        public void UpdateConnections(Terminal oldTerminal, Terminal newTerminal)
        {
            if (oldTerminal.Direction == Direction.Input)
            {
                if (!_sources.TryGetValue(oldTerminal, out var source))
                {
                    source = oldTerminal.GetImmediateSourceTerminal();
                    _sources[oldTerminal] = source;
                    WiringHelpers.UnwireJustTheBranch(oldTerminal);
                }
                if (source != null)
                {
                    WiringHelpers.WireTogether(source, newTerminal, oldTerminal.SourceModelIds);
                }
                return;
            }
            WiringHelpers.ReconnectTo(oldTerminal, newTerminal);
        }

        /// <summary>Records that <paramref name="newNodes"/> replace <paramref name="oldNode"/>: they take on its source model ids.</summary>
        public void UpdateNodes(Node oldNode, IEnumerable<Node> newNodes)
        {
            foreach (var node in newNodes)
            {
                node.MergeSourceModelIds(oldNode);
            }
        }
    }
}
