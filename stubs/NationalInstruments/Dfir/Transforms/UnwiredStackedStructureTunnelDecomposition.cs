// Stand-in for the host framework's UnwiredStackedStructureTunnelDecomposition: gives unwired output tunnels of stacked
// structures their default values. The stand-in's tunnels default themselves, so nothing changes.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class UnwiredStackedStructureTunnelDecomposition : IDfirTransform
    {
        public UnwiredStackedStructureTunnelDecomposition()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
