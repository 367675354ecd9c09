// Stand-in for the host framework's LoopConditionInfiniteModeTransform: marks loops whose condition is never wired as running
// forever. The stand-in loop conditions carry their mode already, so nothing changes.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class LoopConditionInfiniteModeTransform : IDfirTransform
    {
        public LoopConditionInfiniteModeTransform()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
