// Stand-in for the host framework's PluginNodeObsoleteDecompositionStep: replaces obsolete plug-in nodes by their current forms.
// The stand-in graph has no obsolete plug-in nodes.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class PluginNodeObsoleteDecompositionStep : IDfirTransform
    {
        public PluginNodeObsoleteDecompositionStep(TargetCompiler targetCompiler)
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
