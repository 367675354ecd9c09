// Stand-in for the runtime engine's managed wrapper: a handle to a component loaded in the engine.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A handle to an interactive component loaded in the runtime engine.</summary>
    public enum ExecutableComponentToken : long
    {
    }
}
