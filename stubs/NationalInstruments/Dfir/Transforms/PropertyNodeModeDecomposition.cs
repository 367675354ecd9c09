// Stand-in for the host framework's PropertyNodeModeDecomposition: splits property nodes that both read and write. The
// stand-in property nodes are decomposed by the property node decompositions, so nothing changes here.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class PropertyNodeModeDecomposition : IDfirTransform
    {
        public PropertyNodeModeDecomposition()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
