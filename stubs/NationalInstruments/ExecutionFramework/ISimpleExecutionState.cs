// Stand-in for the host framework's execution framework: the coarse state of an executable.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>The coarse state of an executable: idle or reserved to run.</summary>
    public interface ISimpleExecutionState
    {
        /// <summary>The state.</summary>
        ExecutionState State { get; }

        /// <summary>True when it is not running and not reserved to run.</summary>
        bool IsIdle();

        /// <summary>True when it runs or is reserved to run.</summary>
        bool IsReserved();
    }
}
