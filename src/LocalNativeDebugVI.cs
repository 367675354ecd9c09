using System;
using System.Collections.Generic;

using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Restricted;
using NationalInstruments.Restricted.NativeTarget;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// An implementation of a native debugger that interacts with a local native VI (through
    /// <see cref="NativeTarget.LocalNativeExecutableFunction"/>).
    /// </summary>
    public sealed class LocalNativeDebugVI : NativeDebugVI
    {
        /// <summary>
        /// This is read under _cachedExecutionPausedFieldsLock, so DoGetPendingNode returns a value
        /// that matches the last pause or unpause.
        /// </summary>
        private string _cachedPendingNode;
        private readonly Object _cachedExecutionPausedFieldsLock = new Object();

        /// <summary>
        /// Creates a local native debugger for a local native executable.
        /// </summary>
        /// <param name="executableFunction">The native entry point executable running in this process.</param>
        public LocalNativeDebugVI(LocalNativeExecutableFunction executableFunction) : base(executableFunction)
        {
        }

        /// <summary>
        /// Called when execution is actually paused by the pausedForHighlight event.
        /// Sets the state of any debugging variables
        /// that rely on IDebuggableFunction.IsPausedOverriden returning the correct value.
        /// </summary>
        private void UpdateCachedExecutionPausedFields()
        {
            // Refuses to refresh the cache once disposed.
            ThrowIfDisposed();
            lock (_cachedExecutionPausedFieldsLock)
            {
                // When not paused, the pending node is always cleared, so callers get null.
                if (!IsPaused)
                {
                    _cachedPendingNode = null;
                    return;
                }
                UpdateCachedPendingNode();
            }
        }

        private void UpdateCachedPendingNode()
        {
            // A paused function can still report no pending node. The assert below checks only a
            // non-null node.
            _cachedPendingNode = LocalNativeExecutableFunction.PendingNode;
            if (_cachedPendingNode != null)
            {
                Log.Assert(2374219066u, !(_cachedPendingNode).IsEmpty() && ((NativeExecutable)NativeExecutableFunction).CurrentState.IsRunningButPaused(), "It is an error to be in a paused state but have an empty pending node.");
            }
        }
        #region IDebuggableFunction Implementation

        /// <inheritdoc />
        protected override DebugState DoGetCurrentDebugState()
        {
            return LocalNativeExecutableFunction.QueryCurrentDebugState();
        }

        /// <inheritdoc />
        protected override void DoPauseWhenPossible()
        {
            LocalNativeExecutableFunction.PauseWhenPossible();
        }

        /// <inheritdoc />
        protected override string AddProbeCore(String node)
        {
            // A null return signals failure to the base class; on success the node identifier
            // itself is returned.
            if (!LocalNativeExecutableFunction.AddProbe(node))
            {
                return null;
            }
            return node;
        }

        /// <inheritdoc />
        protected override string RemoveProbeCore(String node)
        {
            if (!LocalNativeExecutableFunction.RemoveProbe(node))
            {
                return null;
            }
            return node;
        }

        /// <inheritdoc />
        protected override CallStackRuntimeElement DoGetImmediateCaller()
        {
            return LocalNativeExecutableFunction.GetImmediateCaller();
        }

        /// <inheritdoc />
        protected override IReadOnlyList<CallStackRuntimeElement> DoGetCallStack()
        {
            return LocalNativeExecutableFunction.GetCallStack();
        }

        /// <inheritdoc />
        protected override async Task<string> SetBreakpointCoreAsync(String locationIdentifier)
        {
            bool wasBreakpointSet = await LocalNativeExecutableFunction.SetBreakpointAsync(locationIdentifier);
            CoreEventSource.Log.CustomTraceEvent("CAR_659959", $"Finished the invokation of LocalNativeExecutableFunction.SetBreakpointAsync with wasBreakpointSet being {wasBreakpointSet}");
            // A null return means the breakpoint was not set; otherwise the location identifier is
            // returned.
            return wasBreakpointSet ? locationIdentifier : null;
        }

        /// <inheritdoc />
        protected override async Task<String> ClearBreakpointCoreAsync(String locationIdentifier)
        {
            var brkPtCleared = await LocalNativeExecutableFunction.ClearBreakpointAsync(locationIdentifier);
            return brkPtCleared ? locationIdentifier : null;
        }

        /// <inheritdoc />
        protected override void DoResume()
        {
            LocalNativeExecutableFunction.Resume();
        }

        /// <inheritdoc />
        protected override void DoSetExecutionHighlighting(Boolean isSet)
        {
            LocalNativeExecutableFunction.SetExecutionHighlighting(isSet);
        }

        /// <inheritdoc />
        protected override void EnableRetainWireValuesCore()
        {
            LocalNativeExecutableFunction.EnableRetainWireValues();
        }

        /// <inheritdoc />
        protected override void DisableRetainWireValuesCore()
        {
            LocalNativeExecutableFunction.DisableRetainWireValues();
        }

        /// <inheritdoc />
        protected override void DoForceStepOut()
        {
            LocalNativeExecutableFunction.ForceStepOverHack();
        }

        /// <inheritdoc />
        protected override void DoStepInHack()
        {
            LocalNativeExecutableFunction.StepInHack();
        }

        /// <inheritdoc />
        protected override void DoClearSingleSteppingFlag(string nodeIdentifier)
        {
            LocalNativeExecutableFunction.ClearSingleStepDebugFlag(nodeIdentifier);
        }

        /// <inheritdoc />
        protected override void DoStepOverHack()  
        {
            LocalNativeExecutableFunction.StepOverHack();
        }

        /// <inheritdoc />
        protected override void DoRunAndPause(string nodeIdentifier)
        {
            LocalNativeExecutableFunction.RunAndPause(nodeIdentifier);
        }

        /// <inheritdoc />
        protected override void DoSetCallerTempBreakpoint()
        {
            LocalNativeExecutableFunction.SetCallerTempBreakpoint();
        }

        /// <inheritdoc />
        protected override string DoGetPrecedentNode(string nodeIdentifier)
        {
            return LocalNativeExecutableFunction.PrecedentNode(nodeIdentifier);
        }
        #endregion

        /// <summary>
        /// This is null if the executable is not a LocalNativeExecutableFunction, and then every
        /// Do* method above throws NullReferenceException.
        /// </summary>
        private LocalNativeExecutableFunction LocalNativeExecutableFunction => NativeExecutableFunction as LocalNativeExecutableFunction;

        /// <inheritdoc />
        protected override void DoFinishedHighlighting(uint finishedHighlightingOpaqueCookieArg)
        {
            LocalNativeExecutableFunction.FinishedHighlighting(finishedHighlightingOpaqueCookieArg);
        }

        /// <summary>
        /// Returns the pending node for the VI.  If the VI is not paused, returns null.
        /// </summary>
        protected override string DoGetPendingNode()
        {
            lock (_cachedExecutionPausedFieldsLock)
            {
                return _cachedPendingNode;
            }
        }

        /// <summary>
        /// Allows you to override the DebugState stored by a debugger.
        /// <note type="caution">You almost never need to actually call this method!  Only NIDebugControlVI should need this.</note>
        /// </summary>
        protected override void DoSetCurrentDebugState(DebugState value)
        {
            // The state always comes from the executable through DoGetCurrentDebugState, so a
            // stored override is ignored.
            return;
        }

        /// <summary>
        /// Calls NativeExecutable.IsPaused.
        /// </summary>
        protected override bool IsPausedCore()
        {
            return ((NativeExecutable)NativeExecutableFunction).CurrentState.IsRunningButPaused();
        }

        /// <summary>
        /// Returns the current detailed execution state of the native executable.
        /// </summary>
        protected override IDetailedExecutionState CurrentDetailedExecutionStateCore()
        {
            return ((NativeExecutable)NativeExecutableFunction).CurrentState;
        }

        /// <summary>
        /// Invalidates some state when a debug event happens.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="e">EventArgs for the event.</param>
        protected override void OnExecutionStateChangedFromExecutableCore(object sender, DetailedExecutionStateChangedEventArgs e)
        {
            // The cache is refreshed and the debug events are emitted only when paused status
            // flips. Any other state change just forwards the event.
            if (e.OldExecutionState.IsRunningButPaused() != e.NewExecutionState.IsRunningButPaused())
            {
                // The cache is updated before the about-to-emit events fire, so handlers calling
                // DoGetPendingNode see the new pause state.
                UpdateCachedExecutionPausedFields();
                EmitAboutToEmitDebugEventEvents(e);
            }
            FireDetailedExecutionStateChangedEvent(e);
        }
    }
}
