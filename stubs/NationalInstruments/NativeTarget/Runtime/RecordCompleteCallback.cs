// Stand-in for the runtime engine's managed wrapper: a front-panel recording has ended.
using System;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Called by the engine when a panel recording ends, with the log file name (UTF-8) and its length.</summary>
    public delegate void RecordCompleteCallback(IntPtr logFileName, int logFileNameLength);
}
