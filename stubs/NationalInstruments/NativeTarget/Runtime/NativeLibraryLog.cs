// Stand-in for the runtime engine's managed wrapper: the log of an engine library.
using System;
using NationalInstruments.Core;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>The log an engine library reports through; it writes to the host's log.</summary>
    public sealed class NativeLibraryLog
    {
        public void Assert(uint tag, bool condition, string message) => NationalInstruments.Core.Log.Assert(tag, condition, message);

        public void ReportError(uint tag, string message) => NationalInstruments.Core.Log.ReportError(tag, message);

        public void ReportError(uint tag, Exception exception) => NationalInstruments.Core.Log.ReportError(tag, exception);

        public void ReportError(uint tag, Exception exception, string message) => NationalInstruments.Core.Log.ReportError(tag, exception, message);

        public void ReportErrorInternal(uint tag, Exception exception) => NationalInstruments.Core.Log.ReportErrorInternal(tag, exception);
    }
}
