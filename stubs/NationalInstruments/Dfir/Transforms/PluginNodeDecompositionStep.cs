// Stand-in for the host framework's PluginNodeDecompositionStep: decomposes plug-in nodes that are decomposable
// on the target, each by its own decomposition.
using NationalInstruments.Compiler;
using NationalInstruments.Dfir.Plugin;

namespace NationalInstruments.Dfir.Transforms
{
    public class PluginNodeDecompositionStep : IDfirTransform
    {
        public PluginNodeDecompositionStep(OverloadedPluginNodesBehavior behavior, TargetCompiler targetCompiler)
        {
            Behavior = behavior;
            TargetCompiler = targetCompiler;
        }

        public OverloadedPluginNodesBehavior Behavior { get; }

        public TargetCompiler TargetCompiler { get; }

        /// <summary>The stand-in graph has no plug-in nodes: plug-in nodes are host node classes not written here.</summary>
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
