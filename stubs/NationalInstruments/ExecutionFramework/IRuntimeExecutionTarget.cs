// Stand-in for the host framework's execution framework: the runtime's side of an execution target.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>The runtime's side of an execution target, which holds what is deployed there.</summary>
    public interface IRuntimeExecutionTarget
    {
    }
}
