// Stand-in for the host framework's SineCosineDecomposition: the host's rewrite of fixed-point Sine \& Cosine nodes.
// The host's templates for it are not here, so this stand-in leaves the graph as it is.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class SineCosineDecomposition : IDfirTransform
    {
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
