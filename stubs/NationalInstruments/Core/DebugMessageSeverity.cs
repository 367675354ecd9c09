// Stand-in for the host framework's DebugMessageSeverity: how serious a message for the debug log is.
namespace NationalInstruments.Core
{
    public enum DebugMessageSeverity
    {
        Information = 0,
        Warning = 1,
        Error = 2,
    }
}
