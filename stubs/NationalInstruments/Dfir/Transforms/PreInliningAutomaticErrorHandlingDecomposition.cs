// Stand-in for the host framework's PreInliningAutomaticErrorHandlingDecomposition: readies automatic error handling before
// inlining. The runtime engine handles the automatic error handler nodes itself, so the graph stays as it is.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class PreInliningAutomaticErrorHandlingDecomposition : IDfirTransform
    {
        public PreInliningAutomaticErrorHandlingDecomposition()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
