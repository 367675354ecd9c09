// Stand-in for the host framework's WiringHelpers: wiring terminals together (either argument
// order, fanning out from a source that already has a wire), moving and removing wire ends.
using System.Linq;

namespace NationalInstruments.Dfir
{
    public static class WiringHelpers
    {
        public static Wire WireTogether(Terminal a, Terminal b) => WireTogether(a, b, SourceModelIdSource.NoSourceModelId);

        public static Wire WireTogether(Terminal a, Terminal b, SourceModelIdSource source) => WireTogether(a, b, (SourceModelIdCollection)null);

        /// <summary>
        /// Wires the output (source) terminal of the two to the input (sink) one. A source that already
        /// feeds a wire gets a new branch on it; a sink that was fed before loses that branch.
        /// </summary>
        public static Wire WireTogether(Terminal a, Terminal b, SourceModelIdCollection sourceModelIds)
        {
            Verifier.VerifyArgumentIsNotNull(a, nameof(a));
            Verifier.VerifyArgumentIsNotNull(b, nameof(b));
            var source = a;
            var sink = b;
            if (a.Direction == Direction.Input && b.Direction != Direction.Input)
            {
                source = b;
                sink = a;
            }
            UnwireJustTheBranch(sink);
            var wire = GetOrCreateWire(source);
            if (sourceModelIds != null)
            {
                wire.SetSourceModelId(sourceModelIds);
            }
            wire.CreateSinkTerminal().ConnectTo(sink);
            return wire;
        }

        private static Wire GetOrCreateWire(Terminal source)
        {
            if (source.ConnectedTerminal?.ParentNode is Wire existing && existing.SourceTerminal == source.ConnectedTerminal)
            {
                return existing;
            }
            var diagram = source.OwningDiagram ?? source.ParentNode.ParentDiagram;
            var oldPartner = source.ConnectedTerminal;
            var wire = Wire.Create(diagram);
            wire.SourceTerminal.ConnectTo(source);
            if (oldPartner != null)
            {
                wire.CreateSinkTerminal().ConnectTo(oldPartner);
            }
            return wire;
        }

        /// <summary>
        /// Moves the connection of <paramref name="oldTerminal"/> to <paramref name="newTerminal"/>. When both
        /// are sources and the new one already feeds a wire, the old wire's sinks become branches of that wire.
        /// </summary>
        public static void ReconnectTo(Terminal oldTerminal, Terminal newTerminal)
        {
            var end = oldTerminal.ConnectedTerminal;
            if (end == null)
            {
                return;
            }
            if (newTerminal.IsConnected && end.ParentNode is Wire wire && end == wire.SourceTerminal)
            {
                var sinks = wire.SinkTerminals.Select(s => s.ConnectedTerminal).Where(t => t != null).ToList();
                wire.RemoveFromGraph();
                sinks.ForEach(sink => WireTogether(newTerminal, sink));
                return;
            }
            end.ConnectTo(newTerminal);
        }

        /// <summary>
        /// Removes the wire branch joined to <paramref name="terminal"/>. When that leaves the wire without
        /// sinks, or the branch was the wire's source, the whole wire is removed.
        /// </summary>
        public static void UnwireJustTheBranch(Terminal terminal)
        {
            var end = terminal.ConnectedTerminal;
            if (end == null)
            {
                return;
            }
            if (end.ParentNode is Wire wire && !(terminal.ParentNode is Wire))
            {
                if (end == wire.SourceTerminal || wire.SinkTerminals.Count() <= 1)
                {
                    wire.RemoveFromGraph();
                }
                else
                {
                    wire.RemoveEnd(end);
                }
                return;
            }
            terminal.Disconnect();
        }
    }
}
