// Stand-in for the host framework's TransformSemanticAnalysisEndTransform: ends the semantic analysis of the
// transform list; the compile stops when the graph has errors.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class TransformSemanticAnalysisEndTransform : IDfirTransform
    {
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            if (dfirRoot.HasAnyErrors())
            {
                TargetCompileAbortedDueToErrorException.ThrowIt(dfirRoot.SpecAndQName);
            }
        }
    }
}
