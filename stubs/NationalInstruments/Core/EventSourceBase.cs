// Stand-in for the host framework's event source base (NationalInstruments.Core.EventSourceBase).
using System.Diagnostics.Tracing;

namespace NationalInstruments.Core
{
    /// <summary>The base of the host's event sources.</summary>
    public abstract class EventSourceBase : EventSource
    {
        protected EventSourceBase()
        {
        }
    }
}
