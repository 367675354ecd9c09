// Stand-in for the host framework's execution framework: an executable's state changed.
using System;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>An executable on a target went from one state to another.</summary>
    public class CurrentStateChangedEventArgs<T> : EventArgs
    {
        public CurrentStateChangedEventArgs(IExecutionTarget target, IExecutable executable, T oldExecutionState, T newExecutionState)
        {
            Target = target;
            Executable = executable;
            OldExecutionState = oldExecutionState;
            NewExecutionState = newExecutionState;
        }

        public IExecutionTarget Target { get; }

        public IExecutable Executable { get; }

        public T OldExecutionState { get; }

        public T NewExecutionState { get; }
    }
}
