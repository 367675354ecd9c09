// Stand-in for the host framework's execution framework: a handle to a VI loaded in the runtime engine.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>A handle to a VI loaded in the runtime engine; 0 is no VI.</summary>
    public enum VIReference : long
    {
        Zero = 0,
        Default = 0,
        NullReference = 0,
    }
}
