// Stand-in for the runtime engine's managed side: a VI with a panel loaded in the engine.
using System.Collections.Generic;
using System.Threading;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// A VI (or clone) with a front panel loaded in the runtime engine. Listeners of its state updates
    /// are counted; the first one added gets the current state at once.
    /// </summary>
    public abstract class NativeTopLevelPanelExecutable : NativeExecutable, ITopLevelExecutable
    {
        private int _stateUpdateListeners;

        protected NativeTopLevelPanelExecutable(ExecutionTarget executionTarget, PlatformDispatcher dispatcher, string compiledName, string runtimeName, NativeLVContext context)
            : base(executionTarget, dispatcher, compiledName, runtimeName, context)
        {
        }

        /// <summary>True while it runs as the top of a run.</summary>
        public bool IsRunInProgressAsTopLevel { get; protected set; }

        public ISimpleExecutionState CurrentSimpleExecutionState => CurrentState;

        /// <summary>Stops its run.</summary>
        public abstract void Abort();

        /// <summary>The chain of VIs (runtime names) whose calls lead to this VI or clone, outermost first.</summary>
        public abstract IEnumerable<CallStackEntry> GetClonePath(QualifiedName targetName);

        /// <summary>True while someone listens to its state updates.</summary>
        public bool AreExecutionStateUpdatesEnabled() => Volatile.Read(ref _stateUpdateListeners) > 0;

        /// <summary>Adds a listener of state updates; the first one is sent the current state.</summary>
        public void AddExecutionStateUpdateListener()
        {
            if (Interlocked.Increment(ref _stateUpdateListeners) == 1)
            {
                RaiseExecutionStateChanged(CurrentState, CurrentState);
            }
        }

        public void RemoveExecutionStateUpdateListener()
        {
            if (Interlocked.Decrement(ref _stateUpdateListeners) < 0)
            {
                Interlocked.Exchange(ref _stateUpdateListeners, 0);
            }
        }

        /// <summary>Takes the state and whether it runs as the top of the run.</summary>
        public void SetExecutionState(IDetailedExecutionState newState, bool asTopLevel)
        {
            IsRunInProgressAsTopLevel = asTopLevel && newState.IsRunning();
            SetExecutionState(newState);
        }
    }
}
