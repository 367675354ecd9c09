// Stand-in for the host framework's SquareSimplificationTransform: turns multiplications of a value by itself into squares.
// The stand-in leaves the multiplication, which computes the same value.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class SquareSimplificationTransform : IDfirTransform
    {
        public SquareSimplificationTransform()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
