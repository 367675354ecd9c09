// Stand-in for the host framework's ComplexFixedPointSimplificationDfirTransform: simplifies complex fixed-point arithmetic.
// The stand-in leaves the arithmetic, which computes the same values.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class ComplexFixedPointSimplificationDfirTransform : IDfirTransform
    {
        public ComplexFixedPointSimplificationDfirTransform()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
