// Stand-in for the host framework's CoreEventSource: the host's own trace events.
using System.Diagnostics.Tracing;

namespace NationalInstruments.Core
{
    /// <summary>The host's trace events; <see cref="CustomTraceEvent"/> writes a tagged message.</summary>
    [EventSource(Name = "NationalInstruments-Core")]
    public sealed class CoreEventSource : EventSourceBase
    {
        public static CoreEventSource Log { get; } = new CoreEventSource();

        private CoreEventSource()
        {
        }

        [Event(1, Level = EventLevel.Verbose, Message = "{0}: {1}")]
        public void CustomTraceEvent(string tag, string message)
        {
            if (IsEnabled())
            {
                WriteEvent(1, tag, message);
            }
        }
    }
}
