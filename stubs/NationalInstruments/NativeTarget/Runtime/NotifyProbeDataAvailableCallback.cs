// Stand-in for the runtime engine's managed wrapper: a probed signal has a value.
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Called by the engine after a probed signal is produced.</summary>
    public delegate void NotifyProbeDataAvailableCallback(MarshallableExecutableId executableId, SignalDataInfo signalDataInfo);
}
