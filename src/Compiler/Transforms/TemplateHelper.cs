using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Transforms;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Helper for VI templates
    /// </summary>
    public static class TemplateHelper
    {
        /// <summary>
        /// Creates a MethodCall and unwires the nodeToReplace and rewires it to the MethodCall. nodeToReplace should remain in the graph after calling this method.
        /// </summary>
        public static void HandleReplacementAsCall(Node nodeToReplace, DfirRoot template, out IEnumerable<Node> replacementNodes)
        {
            // Each terminal maps to a template data item whose type is pinned to the terminal's
            // type, with adaptation to the diagram type turned off. Indicator items become output
            // terminals and all others become inputs.
            List<Tuple<Terminal, int, Direction>> oldTerminalMappingsData = nodeToReplace.Terminals.Select(t =>
            {
                DataItem added = TerminalToDataAccessorHelper.MapMethodCallTerminalToDataAccessor(t, template).DataItem;
                added.AdaptToDiagramType = false;
                added.DataType = t.DataType;
                return Tuple.Create(t, added.ConnectorPaneIndex, added.ConnectorPaneConfiguration == DataItemConnectorPaneConfiguration.Indicator ? Direction.Output : Direction.Input);
            }).ToList();

            var methodCall = MethodCall.Create(nodeToReplace.ParentDiagram, template);
            // Unconnected terminals are skipped; only wired terminals need their wires moved.
            oldTerminalMappingsData.Where(tm => tm.Item1.IsConnected).ForEach(oldTerminalMapping =>
            {
                // The call terminal is found by connector pane index and direction, so the
                // template's connector pane must match the node's terminals.
                Terminal relatedMCTerminal = methodCall.GetTerminalFromCallIndex(oldTerminalMapping.Item2, oldTerminalMapping.Item3);

                // reconnect old support to new method call
                WiringHelpers.ReconnectTo(oldTerminalMapping.Item1, relatedMCTerminal);
            });

            replacementNodes = new[] { methodCall };
        }
    }
}
