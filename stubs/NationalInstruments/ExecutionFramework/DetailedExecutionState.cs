// Stand-in for the host framework's execution framework: one value of an executable's state.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>An executable's state; the values are shared, compare them by <see cref="State"/>.</summary>
    public sealed class DetailedExecutionState : IDetailedExecutionState
    {
        private static readonly DetailedExecutionState[] _values =
        {
            new DetailedExecutionState(ExecutionState.Idle),
            new DetailedExecutionState(ExecutionState.Reserved),
            new DetailedExecutionState(ExecutionState.Running),
            new DetailedExecutionState(ExecutionState.RunningButPaused),
            new DetailedExecutionState(ExecutionState.ExecutionError),
        };

        private DetailedExecutionState(ExecutionState state)
        {
            State = state;
        }

        /// <summary>The value of <paramref name="state"/>.</summary>
        public static DetailedExecutionState FromState(ExecutionState state) => _values[(int)state];

        public ExecutionState State { get; }

        public bool IsIdle() => State == ExecutionState.Idle || State == ExecutionState.ExecutionError;

        public bool IsReserved() => !IsIdle();

        public bool IsRunning() => State == ExecutionState.Running || State == ExecutionState.RunningButPaused;

        public bool IsRunningButPaused() => State == ExecutionState.RunningButPaused;

        public override string ToString() => State.ToString();
    }
}
