// Stand-in for the host framework's execution framework: why an execution state changed.
namespace NationalInstruments.ExecutionFramework
{
    public enum ExecutionStateChangeReason
    {
        Unknown,
        UserRequest,
        Breakpoint,
        Step,
    }
}
