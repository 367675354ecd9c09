// Stand-in for the host framework's classes of object an execution reference refers to.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>The class of object an execution reference refers to.</summary>
    public enum ExecutionReferenceNativeClassId
    {
        VirtualInstrument,
    }
}
