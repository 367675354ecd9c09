// Stand-in for the host framework's MethodCallToDynamicDispatchTransform: turns calls of dynamically dispatched class methods into
// dynamic dispatch calls. The runtime engine dispatches calls itself, so the calls stay as they are.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class MethodCallToDynamicDispatchTransform : IDfirTransform
    {
        public MethodCallToDynamicDispatchTransform()
        {
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
