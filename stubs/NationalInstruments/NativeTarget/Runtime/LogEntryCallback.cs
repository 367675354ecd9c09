// Stand-in for the runtime engine's managed wrapper: the engine writes a log entry.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Called by the engine for each log entry at or above the registered level.</summary>
    public delegate void LogEntryCallback(string file, int line, string rcsid, DebugOutputLevel level, int uid, string message);
}
