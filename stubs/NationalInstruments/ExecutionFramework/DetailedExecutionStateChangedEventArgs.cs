// Stand-in for the host framework's execution framework: an executable's detailed state changed.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>An executable's detailed state changed.</summary>
    public class DetailedExecutionStateChangedEventArgs : CurrentStateChangedEventArgs<IDetailedExecutionState>
    {
        public DetailedExecutionStateChangedEventArgs(IExecutionTarget target, IExecutable executable,
            IDetailedExecutionState oldExecutionState, IDetailedExecutionState newExecutionState)
            : base(target, executable, oldExecutionState, newExecutionState)
        {
        }
    }
}
