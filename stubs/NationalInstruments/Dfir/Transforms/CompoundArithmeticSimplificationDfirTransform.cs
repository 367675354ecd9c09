// Stand-in for the host framework's CompoundArithmeticSimplificationDfirTransform: simplifies compound arithmetic nodes with
// one input. The stand-in keeps compound arithmetic nodes as they are; the runtime engine computes them.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class CompoundArithmeticSimplificationDfirTransform : IDfirTransform
    {
        public CompoundArithmeticSimplificationDfirTransform()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
