// Stand-in for the host framework's AutomaticErrorHandlingDecomposition: decomposes automatic error handling. The runtime
// engine handles the automatic error handler nodes itself, so the graph stays as it is.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class AutomaticErrorHandlingDecomposition : IDfirTransform
    {
        public AutomaticErrorHandlingDecomposition()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
