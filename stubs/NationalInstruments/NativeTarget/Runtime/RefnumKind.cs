// Stand-in for the runtime engine's managed side: the kinds of refnum the engine's object manager knows.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A kind of refnum registered with the engine's object manager.</summary>
    public enum RefnumKind
    {
        GenericRefnum,
        Queue,
        Notifier,
        DataValueReference,
        Occurrence,
        ActiveX,
        AsynchronousChannel,
        ExecutionReference,
    }
}
