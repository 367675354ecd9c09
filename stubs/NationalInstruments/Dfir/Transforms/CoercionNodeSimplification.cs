// Stand-in for the host framework's CoercionNodeSimplification: removes coercions between equal types. The stand-in graph has
// no coercion nodes (conversions are explicit), so there is nothing to remove.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class CoercionNodeSimplification : IDfirTransform
    {
        public CoercionNodeSimplification()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
