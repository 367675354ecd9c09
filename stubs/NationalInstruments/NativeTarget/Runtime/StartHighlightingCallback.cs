// Stand-in for the runtime engine's managed wrapper: the engine highlights a node's signals.
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Called by the engine, in highlighted execution, with the values of a node's signals; the
    /// engine waits until the cookie comes back through NCGFinishedHiliting.
    /// </summary>
    public delegate void StartHighlightingCallback(MarshallableExecutableId executableId, int signalDataInfoArraySize,
        SignalDataInfo[] signalDataInfoArray, uint finishedHighlightingOpaqueCookie);
}
