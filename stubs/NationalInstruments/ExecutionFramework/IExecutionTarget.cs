// Stand-in for the host framework's IExecutionTarget: where built and deployed items run.
namespace NationalInstruments.ExecutionFramework
{
    public interface IExecutionTarget
    {
    }
}
