// Stand-in for the runtime engine's managed wrapper: a handle to a class loaded in the engine.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A handle to a class loaded in the runtime engine; 0 is none.</summary>
    public enum TypeReference : long
    {
    }
}
