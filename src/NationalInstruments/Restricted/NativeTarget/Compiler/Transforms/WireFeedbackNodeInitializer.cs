/*
 * Finds feedback input nodes that use inherited initialization and whose output node's init
 * terminal is unwired. For each one, it creates a constant on the same diagram that holds the
 * default value of the init terminal's data type, and wires the constant to that terminal.
 */
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;

namespace NationalInstruments.Restricted.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Wires up uninitialized feedback nodes with (inherited) zero-values.
    /// </summary>
    internal class WireFeedbackNodeInitializer : IDfirTransform
    {
        /// <inheritdoc />
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // ToArray collects the matching nodes before any constant is added, so the node
            // enumeration is not running while the diagrams change.
            var feedbackInputNodes = dfirRoot.BlockDiagram.GetAllNodes().OfType<FeedbackInputNode>()
                .Where(n => n.InitStyle == InitStyle.Inherited && !n.OutputNode.InitTerminal.IsConnected).ToArray();
            foreach (var feedbackInputNode in feedbackInputNodes)
            {
                var initType = feedbackInputNode.OutputNode.InitTerminal.DataType;
                var constNode = Constant.Create(
                    feedbackInputNode.ParentDiagram,
                    initType.CreateDefaultValue(),
                    initType);
                // The constant is given the feedback node's source model ids.
                constNode.SetSourceModelIdsForNodeAndTerminals(feedbackInputNode.SourceModelIds);
                WiringHelpers.WireTogether(feedbackInputNode.OutputNode.InitTerminal, constNode.OutputTerminal, feedbackInputNode.SourceModelIds);
            }
        }
    }
}
