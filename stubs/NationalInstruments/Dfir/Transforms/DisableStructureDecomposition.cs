// Stand-in for the host framework's DisableStructureDecomposition: replaces diagram disable structures by their enabled
// frame. The stand-in graph has no disable structures, so there is nothing to replace.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class DisableStructureDecomposition : IDfirTransform
    {
        public DisableStructureDecomposition()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
