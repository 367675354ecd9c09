// Stand-in for the runtime engine's managed side: how the engine cleans up refnums of a class.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>How the engine cleans up refnums left open when their VI stops.</summary>
    public enum RefnumCleanupMode
    {
        NativeRefnum,
    }
}
