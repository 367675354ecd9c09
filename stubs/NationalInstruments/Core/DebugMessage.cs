// Stand-in for the host framework's DebugMessage: a message for the host's debug log.
namespace NationalInstruments.Core
{
    public class DebugMessage : IDebugMessage
    {
        public DebugMessage(string source, DebugMessageSeverity severity, string message, bool highlightSource)
        {
            Source = source;
            Severity = severity;
            Message = message;
            HighlightSource = highlightSource;
        }

        public string Source { get; }

        public DebugMessageSeverity Severity { get; }

        public string Message { get; }

        public bool HighlightSource { get; }

        public override string ToString() => $"[{Severity}] {Source}: {Message}";
    }
}
