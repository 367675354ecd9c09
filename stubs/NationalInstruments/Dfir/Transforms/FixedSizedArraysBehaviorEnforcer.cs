// Stand-in for the host framework's FixedSizedArraysBehaviorEnforcer: makes operations on fixed size arrays keep their
// sizes. The stand-in's array operations keep the types semantic analysis gives them, so nothing changes.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class FixedSizedArraysBehaviorEnforcer : IDfirTransform
    {
        public FixedSizedArraysBehaviorEnforcer()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
