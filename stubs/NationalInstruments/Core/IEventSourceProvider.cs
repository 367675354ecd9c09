// Stand-in for the host framework's event source export (NationalInstruments.Core.IEventSourceProvider).
using System.Diagnostics.Tracing;

namespace NationalInstruments.Core
{
    /// <summary>A MEF part that hands the host an event source to listen to.</summary>
    public interface IEventSourceProvider
    {
        EventSource EventSource { get; }
    }
}
