// Stand-in for the host framework's own event source (NationalInstruments.Core.CoreEventSource): free-form trace
// events the plug-in writes while debugging.
using System.Diagnostics.Tracing;

namespace NationalInstruments.Core
{
    public sealed class CoreEventSource : EventSourceBase
    {
        public static CoreEventSource Log { get; } = new CoreEventSource();

        /// <summary>A trace event of the caller's own: an identifier and a message.</summary>
        [Event(1, Level = EventLevel.Verbose, Message = "{0}: {1}")]
        public void CustomTraceEvent(string identifier, string message) => WriteEvent(1, identifier, message);
    }
}
