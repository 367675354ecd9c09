// Stand-in for the host framework's dispatcher priorities.
namespace NationalInstruments.Core
{
    /// <summary>Priority of work queued on a <see cref="PlatformDispatcher"/>.</summary>
    public enum PlatformDispatcherPriority
    {
        Normal,
    }
}
