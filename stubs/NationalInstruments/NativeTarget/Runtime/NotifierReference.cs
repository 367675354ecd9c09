// Stand-in for the runtime engine's managed wrapper: a handle to a registered notification.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A handle to a callback registration in the runtime engine.</summary>
    public enum NotifierReference : long
    {
    }
}
