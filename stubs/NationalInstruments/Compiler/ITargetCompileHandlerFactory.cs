// Stand-in for the host framework's ITargetCompileHandlerFactory: makes one compile handler for a delegating target compiler.
using NationalInstruments.Core;

namespace NationalInstruments.Compiler
{
    public interface ITargetCompileHandlerFactory
    {
        TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager);
    }
}
