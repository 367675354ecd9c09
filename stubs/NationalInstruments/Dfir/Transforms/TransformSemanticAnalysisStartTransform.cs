// Stand-in for the host framework's TransformSemanticAnalysisStartTransform: starts the semantic analysis of the
// transform list. It propagates types, lets the target check every node (its target node checks), and stops the
// compile when the graph then has errors.
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class TransformSemanticAnalysisStartTransform : IAsyncDfirTransform
    {
        public TransformSemanticAnalysisStartTransform(TargetCompiler targetCompiler, object semanticAnalysisOptions)
        {
            TargetCompiler = targetCompiler;
        }

        public TargetCompiler TargetCompiler { get; }

        public async Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            await new TransformSemanticAnalysisPerformingTransform(false, nameof(TransformSemanticAnalysisStartTransform)).ExecuteAsync(dfirRoot, cancellationToken);
            foreach (var node in dfirRoot.GetAllNodesIncludingSelf().ToList())
            {
                cancellationToken.ThrowIfCanceled();
                await TargetCompiler.TargetCheckNodeAsync(node);
            }
            if (dfirRoot.HasAnyErrors())
            {
                TargetCompileAbortedDueToErrorException.ThrowIt(dfirRoot.SpecAndQName);
            }
        }
    }
}
