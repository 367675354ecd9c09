/*
 * Rewrites a DFIR graph so that each timing node counting 32-bit milliseconds becomes a legacy
 * primitive. Execute walks every node on the block diagram and filters by type, unit and counter
 * size. Each match goes to the replacement method, which builds the primitive and pairs terminals
 * by index, giving each the original direction and a UInt32 type. It then moves wires and node
 * associations through a decomposition associator and removes the original node. The concrete
 * timing node type selects the primitive ID and its access scope.
 */
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Compiler.Dfir;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Transform that replaces 32-bit millisecond timing nodes with the equivalent legacy primitives.
    /// </summary>
    public class TimingNodeDecomposition : IDfirTransform
    {
        /// <summary>
        /// Executes the transform.
        /// </summary>
        /// <param name="dfirRoot">The root of the DFIR graph upon which the transform will operate.</param>
        /// <param name="cancellationToken">A cooperative cancellation token.</param>
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // The node list is copied with ToArray so the loop walks a fixed snapshot while
            // replacements add and remove nodes in the graph.
            var nodesToDecompose = dfirRoot.BlockDiagram.GetAllNodes().ToArray();
            foreach (var node in nodesToDecompose)
            {
                if (node is TimingNodeBase timingNode)
                {
                    if (timingNode.Units == TimingUnit.MilliSeconds &&
                        timingNode.CounterSize == TimingCounterSize.Bits32)
                    {
                        ReplaceThirtyTwoBitMillisecondTimingNodeWithLegacyPrimitive(timingNode);
                    }
                }
            }
        }

        private static void ReplaceThirtyTwoBitMillisecondTimingNodeWithLegacyPrimitive(TimingNodeBase originalNode)
        {
            var associator = DecompositionAssociator.Create();

            var legacyPrimitive = CreateLegacyPrimitiveForTimingNode(originalNode);

            // Terminals are matched by position, so the legacy primitive must expose at least as
            // many terminals as the timing node, in the same order.
            for(var i = 0; i < originalNode.Terminals.Count; ++i)
            {
                var originalTerminal = originalNode.Terminals[i];
                var legacyTerminal = legacyPrimitive.Terminals[i];
                legacyTerminal.Direction = originalTerminal.Direction;
                legacyTerminal.DataType = PFTypes.UInt32;

                associator.UpdateConnections(
                    originalTerminal,
                    legacyTerminal);
            }

            // UpdateNodes links the original node to its replacement before
            // RemoveFromGraphWithUnwire detaches the original from the graph.
            associator.UpdateNodes(originalNode, new[] {legacyPrimitive});
            originalNode.RemoveFromGraphWithUnwire();
        }

        private static LegacyPrimitive CreateLegacyPrimitiveForTimingNode(TimingNodeBase node)
        {
            bool pollingNode, fpgaCompatible;
            int primitiveId;

            // Tick count nodes get a non-polling primitive that is not FPGA-compatible. Wait nodes
            // get a polling, FPGA-compatible one. Any other type logs an error and returns null.
            if (node is TickCountNode)
            {
                primitiveId = 1300;
                pollingNode = false;
                fpgaCompatible = false;
            }
            else
            {
                pollingNode = true;
                fpgaCompatible = true;

                if (node is WaitNode)
                {
                    primitiveId = 1302;
                }
                else if (node is WaitUntilNextMultipleNode)
                {
                    primitiveId = 1327;
                }
                else
                {
                    Log.ReportError(2621174165u, string.Format("Encountered an unexpected timing node. Node type: {0}", node.GetType()));
                    return null;
                }
            }

            // When pollingNode is true the access scope is Pollable, and when it is false the
            // scope is Programmatic.
            return LegacyPrimitive.Create(node.ParentDiagram, "Tick Count (ms)", primitiveId, ioParam: false, fpgaCompatible: fpgaCompatible, accessScope: pollingNode ? LiveUI.LiveAccessScope.Pollable : LiveUI.LiveAccessScope.Programmatic);
        }
    }
}
