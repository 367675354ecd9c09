// Stand-in for the runtime engine's managed side: something loaded in the engine (a VI, a clone or a
// class), with the execution state the engine last reported for it.
using System;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Something loaded in the runtime engine. Holds its names, its target and its execution state;
    /// <see cref="SetExecutionState"/> raises <see cref="CurrentSimpleExecutionStateChanging"/> before
    /// and <see cref="ExecutionStateChangedFromExecutable"/> after the state changes.
    /// </summary>
    public abstract class NativeExecutable : IExecutable, IDisposable
    {
        private IDetailedExecutionState _currentState = DetailedExecutionState.FromState(ExecutionState.Idle);

        protected NativeExecutable(ExecutionTarget executionTarget, PlatformDispatcher dispatcher, string compiledName, string runtimeName, NativeLVContext context)
        {
            Target = executionTarget;
            Dispatcher = dispatcher;
            CompiledName = compiledName;
            RuntimeName = runtimeName;
            LVContext = context;
        }

        /// <summary>The target it is deployed to.</summary>
        public ExecutionTarget Target { get; }

        /// <summary>The target it is deployed to.</summary>
        public IExecutionTarget ExecutionTarget => Target;

        /// <summary>The dispatcher its events are meant for.</summary>
        protected PlatformDispatcher Dispatcher { get; }

        public string CompiledName { get; }

        /// <summary>The name the runtime engine knows it by ("component::name").</summary>
        public string RuntimeName { get; }

        /// <summary>The component part of its runtime name.</summary>
        public virtual string CompiledComponentName => RuntimeNameHelper.GetComponentNameFromRuntimeString(RuntimeName ?? string.Empty);

        /// <summary>The engine context it is loaded in.</summary>
        public NativeLVContext LVContext { get; }

        public bool IsDisposed { get; private set; }

        /// <summary>The state the engine last reported.</summary>
        public IDetailedExecutionState CurrentState => _currentState;

        /// <summary>Raised before the state changes.</summary>
        public event EventHandler<CurrentStateChangedEventArgs<ISimpleExecutionState>> CurrentSimpleExecutionStateChanging;

        /// <summary>Raised after the state changed.</summary>
        public event EventHandler<DetailedExecutionStateChangedEventArgs> ExecutionStateChangedFromExecutable;

        /// <summary>Takes the state the engine reports; raises the events when it differs from the current one.</summary>
        public void SetExecutionState(IDetailedExecutionState newState)
        {
            var oldState = _currentState;
            if (oldState.State == newState.State)
            {
                return;
            }
            CurrentSimpleExecutionStateChanging?.Invoke(this, new CurrentStateChangedEventArgs<ISimpleExecutionState>(ExecutionTarget, this, oldState, newState));
            _currentState = newState;
            RaiseExecutionStateChanged(oldState, newState);
        }

        protected void RaiseExecutionStateChanged(IDetailedExecutionState oldState, IDetailedExecutionState newState)
        {
            ExecutionStateChangedFromExecutable?.Invoke(this, new DetailedExecutionStateChangedEventArgs(ExecutionTarget, this, oldState, newState));
        }

        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(CompiledName);
            }
        }

        /// <summary>Checks what must hold for every instance.</summary>
        protected virtual void CheckObjectInvariants()
        {
            Verifier.VerifyValueIsNotNull(CompiledName, nameof(CompiledName));
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            DisposeCore();
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases what it holds in the engine.</summary>
        protected virtual void DisposeCore()
        {
        }
    }
}
