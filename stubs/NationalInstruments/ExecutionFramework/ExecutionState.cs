// Stand-in for the host framework's execution framework: the states a deployed executable is in.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>The state of an executable as the runtime engine reports it.</summary>
    public enum ExecutionState
    {
        /// <summary>Loaded and not running.</summary>
        Idle,

        /// <summary>Reserved to run as a sub-VI of a running VI.</summary>
        Reserved,

        /// <summary>Running.</summary>
        Running,

        /// <summary>Running and paused (at a breakpoint, a step or on request).</summary>
        RunningButPaused,

        /// <summary>Stopped by a run-time error.</summary>
        ExecutionError,
    }
}
