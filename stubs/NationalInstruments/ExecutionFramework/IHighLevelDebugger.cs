// Stand-in for the host framework's execution framework: a debugger that reports probe values and highlighted execution.
using System;

namespace NationalInstruments.ExecutionFramework
{
    public interface IHighLevelDebugger
    {
        event EventHandler<ProbeHitEventArgs> ProbeDataAvailable;

        event EventHandler<ExecutionPausedForHighlightExecutionEventArgs> ExecutionPausedForHighlightExecution;
    }
}
