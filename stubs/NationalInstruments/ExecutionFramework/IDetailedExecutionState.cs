// Stand-in for the host framework's execution framework: the detailed state of an executable.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>The detailed state of an executable: also whether it runs and is paused.</summary>
    public interface IDetailedExecutionState : ISimpleExecutionState
    {
        /// <summary>True while it runs, paused or not.</summary>
        bool IsRunning();

        /// <summary>True while it runs and is paused.</summary>
        bool IsRunningButPaused();
    }
}
