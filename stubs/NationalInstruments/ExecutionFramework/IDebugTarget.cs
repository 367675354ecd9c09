// Stand-in for the host framework's execution framework: the debugger service of a target.
namespace NationalInstruments.ExecutionFramework
{
    public interface IDebugTarget
    {
        /// <summary>The debugger of a running executable of the target.</summary>
        IDebuggableFunction GetDebuggerForFunction(ITopLevelExecutable executableFunction);
    }
}
