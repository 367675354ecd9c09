// Stand-in for the runtime engine's managed wrapper: severity of the engine's log entries.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Severity of a log entry the engine reports.</summary>
    public enum DebugOutputLevel
    {
        Info,
        Warning,
        Error,
    }
}
