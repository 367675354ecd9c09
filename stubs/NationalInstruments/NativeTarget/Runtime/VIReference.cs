// Stand-in for the runtime engine's managed wrapper: a handle to a VI loaded in the engine.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A handle to a VI loaded in the runtime engine; 0 is no VI.</summary>
    public enum VIReference : long
    {
        Zero = 0,
        Default = 0,
        NullReference = 0,
    }
}
