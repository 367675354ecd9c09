// Stand-in for the host framework's PolymorphicDecomposition: a scalar primitive wired with arrays is
// put in a for loop that applies it element by element.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir.Transforms
{
    public static class PolymorphicDecomposition
    {
        /// <summary>
        /// When a connected input of <paramref name="node"/> carries an array (and the node works on scalars),
        /// moves the node into a new for loop: array inputs come in through indexing tunnels, other inputs
        /// through plain tunnels, outputs leave through indexing tunnels that build arrays. Returns the loop,
        /// or null when nothing was done.
        /// </summary>
        public static Structure DecomposeArrayOperation(Node node)
        {
            if (node is Primitive primitive && primitive.TakesArrays)
            {
                return null;
            }
            if (!node.InputTerminals.Any(t => t.IsConnected && t.DataType.IsArray()))
            {
                return null;
            }
            var diagram = node.ParentDiagram;
            var sources = node.InputTerminals.ToDictionary(t => t, t => t.GetImmediateSourceTerminal());
            var sinks = node.OutputTerminals.ToDictionary(t => t, SinksOf);
            foreach (var terminal in node.Terminals)
            {
                WiringHelpers.UnwireJustTheBranch(terminal);
            }

            var loop = ForLoop.Create(diagram);
            node.MoveTo(loop.Diagram);
            foreach (var pair in sources.Where(p => p.Value != null))
            {
                var tunnel = Tunnel.Create(loop, Direction.Input);
                tunnel.IsAutoIndexed = pair.Value.DataType.IsArray();
                tunnel.GetOuterTerminal(0).DataType = pair.Value.DataType;
                var elementType = tunnel.IsAutoIndexed ? pair.Value.DataType.GetElementType() : pair.Value.DataType;
                tunnel.GetInnerTerminal(0, 0).DataType = elementType;
                pair.Key.DataType = elementType;
                WiringHelpers.WireTogether(pair.Value, tunnel.GetOuterTerminal(0));
                WiringHelpers.WireTogether(tunnel.GetInnerTerminal(0, 0), pair.Key);
            }
            foreach (var pair in sinks.Where(p => p.Value.Count > 0))
            {
                var tunnel = Tunnel.Create(loop, Direction.Output);
                tunnel.IsAutoIndexed = true;
                tunnel.GetInnerTerminal(0, 0).DataType = pair.Key.DataType;
                tunnel.GetOuterTerminal(0).DataType = pair.Key.DataType.MakeArray(1);
                WiringHelpers.WireTogether(pair.Key, tunnel.GetInnerTerminal(0, 0));
                foreach (var sink in pair.Value)
                {
                    WiringHelpers.WireTogether(tunnel.GetOuterTerminal(0), sink);
                }
            }
            return loop;
        }

        private static List<Terminal> SinksOf(Terminal output)
        {
            var end = output.ConnectedTerminal;
            if (end?.ParentNode is Wire wire)
            {
                return wire.SinkTerminals.Select(s => s.ConnectedTerminal).Where(t => t != null).ToList();
            }
            return end == null ? new List<Terminal>() : new List<Terminal> { end };
        }
    }
}
