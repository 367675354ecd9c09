// Stand-in for the runtime engine's managed wrapper: whether a call waits for the engine.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Whether a call into the engine waits for it to finish.</summary>
    public enum Synchronization
    {
        Asynchronous,
        WaitForCompletion,
    }
}
