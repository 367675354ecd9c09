// Stand-in for the host framework's IDebugMessage: a message for the host's debug log.
namespace NationalInstruments.Core
{
    public interface IDebugMessage
    {
        string Source { get; }

        DebugMessageSeverity Severity { get; }

        string Message { get; }

        /// <summary>True when the editor should show where the message comes from.</summary>
        bool HighlightSource { get; }
    }
}
