// Stand-in for the runtime engine's managed side: takes the engine's log entries into the host's log.
using NationalInstruments.Core;

namespace NationalInstruments.NativeTarget.Runtime
{
    public static class LoggingSupport
    {
        /// <summary>The least serious level of the engine's entries that are logged.</summary>
        public static DebugOutputLevel MinimumLoggingLevel { get; set; } = DebugOutputLevel.Warning;

        /// <summary>Logs one entry of the engine: entries of at least <see cref="MinimumLoggingLevel"/> go to the host's debug log, errors also to <paramref name="log"/>.</summary>
        public static void HandleLogEntry(NativeLibraryLog log, string file, int line, string rcsid, DebugOutputLevel level, int uid, string message)
        {
            if (level < MinimumLoggingLevel)
            {
                return;
            }
            string text = $"{message} ({file}:{line}, {uid})";
            if (level >= DebugOutputLevel.Error)
            {
                log.ReportError(unchecked((uint)uid), text);
            }
            DebugHostSupport.LogMessage(new DebugMessage(file, level >= DebugOutputLevel.Error ? DebugMessageSeverity.Error : DebugMessageSeverity.Warning, text, false));
        }
    }
}
