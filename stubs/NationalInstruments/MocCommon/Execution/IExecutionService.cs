// Stand-in for the host framework's IExecutionService: runs an item (compiling and deploying what it needs).
namespace NationalInstruments.MocCommon.Execution
{
    public interface IExecutionService
    {
    }
}
