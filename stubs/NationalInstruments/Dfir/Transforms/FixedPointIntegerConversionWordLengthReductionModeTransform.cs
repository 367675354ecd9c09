// Stand-in for the host framework's FixedPointIntegerConversionWordLengthReductionModeTransform: lets fixed-point to integer
// conversions drop word length. The stand-in's conversions keep the types semantic analysis gives them.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class FixedPointIntegerConversionWordLengthReductionModeTransform : IDfirTransform
    {
        public FixedPointIntegerConversionWordLengthReductionModeTransform()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
