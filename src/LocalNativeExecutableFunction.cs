using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.LabVIEW.Compiler.Interfaces;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.NativeTarget;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    // There are two compilers in play. The code in here is responsible for compiling native code.
    // There is another compiler which emits the graphical/bytecode format.This code is responsible for loading
    // and running those formats.

    /// <summary> Live, running, native executable code. </summary>
    [System.Diagnostics.DebuggerDisplay("NativeExecutable: CompileName={CompiledName}")]
    public class LocalNativeExecutableFunction : LocalNativeRuntimeExecutableFunction, IExecutableDataRecordingProvider
    {
        private LocalNativeExecutionTarget _target
        {
            get
            {
                return ExecutionTarget as LocalNativeExecutionTarget;
            }
        }

        private Synchronization _disposeSynchronization;
        private RecordCompleteCallback _currentCallback = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">identifies this NativeExecutable within the LocalDataspace</param>
        /// <param name="runtimeIdentity">If this shared library is monomorphic, the name of the shared library. If this shared library is polymorhpic, then this is the same as the "id"</param>
        /// <param name="viRef">VI reference associated with this code. Used when calling back into LabVIEW.</param>
        /// <param name="target"></param>
        public LocalNativeExecutableFunction(NativeExecutableId id, string runtimeIdentity, VIReference viRef, NativeExecutionTarget target)
            : this(id, runtimeIdentity, viRef, null, null, target)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">identifies this NativeExecutable within the dataspace</param>
        /// <param name="runtimeIdentity">If this shared library is monomorphic, the name of the shared library. If this shared library is polymorhpic, then this is the same as the "id"</param>
        /// <param name="viRef">VI reference associated with this code. Used when calling back into LabVIEW.</param>
        /// <param name="dataspace">block diagram script data</param>
        /// <param name="panel">script of the controls and indicators on the panel</param>
        /// <param name="target"></param>
        public LocalNativeExecutableFunction(NativeExecutableId id, string runtimeIdentity, VIReference viRef, IDataspace dataspace, string panel, NativeExecutionTarget target)
            : base(viRef, id.Name, runtimeIdentity, target, target.UIDispatcher, dataspace as NativeDataspace, panel)
        {
            NativeExecutableId = id;
        }

        /// <summary>
        /// clone constructor
        /// </summary>
        protected LocalNativeExecutableFunction(LocalNativeExecutableFunction nativeExecutableFunction, NativeExecutableId id, VIReference cloneReference)
            : base(nativeExecutableFunction, (NativeDataspace)nativeExecutableFunction.CloneDataspace(cloneReference), cloneReference)
        {
            NativeExecutableId = id;
        }

        public NativeExecutableId NativeExecutableId
        {
            get;
            private set;
        }

        /// <summary>
        /// The debug maps of the compiled VI (its nodes' and wires' identifiers and the engine's indexes), read when it is loaded.
        /// </summary>
        public IDebugMaps DebugMaps { get; internal set; }

        public override bool MatchesUnmodifiedSource
        {
            get
            {
                // Any extra document info on the id means the code was built from modified source.
                // Only an empty or null value counts as matching.
                return string.IsNullOrEmpty(NativeExecutableId.GetDocumentExtraInfo());
            }
        }

        public override LocalNativeRuntimeExecutableFunction CloneNativeExecutable(
            NativeExecutableId id,
            VIReference cloneReference)
        {
            return CloneLocalNativeExecutableFunction(id, cloneReference);
        }

        public LocalNativeExecutableFunction CloneLocalNativeExecutableFunction(
            NativeExecutableId id,
            VIReference cloneReference)
        {
            // The clone shares the native code but gets its own cloned dataspace tied to
            // cloneReference. Disposing a clone never closes the instrument, as DisposeCore shows.
            return new LocalNativeExecutableFunction(this, id, cloneReference);
        }

        protected internal VIReference GetVIReference()
        {
            ThrowIfDisposed();
            return VIReference;
        }

        public bool HasSameVIReferenceAs(LocalNativeExecutableFunction other)
        {
            // This compares against the other function's reference; both sides throw if they are
            // disposed.
            return other.HasSameVIReferenceAs(GetVIReference());
        }

        public bool HasSameVIReferenceAs(VIReference viRef)
        {
            return viRef == GetVIReference();
        }

        /// <summary>
        /// Determines the cloneNumber for the callee, for caller's use in setting
        /// its function reference. connected parameters in caller are to a unique clone
        /// per call hierarchy (at run time), so we cannot just cache the dynamic
        /// subvi reference inside sub vi (or its cloned or released executables), we must cache
        /// clone/release to reference it.
        ///
        /// @param[in] caller is the calling NativeExecutable's viref, currently on target stack
        /// @param[in] callee is the subvi NativeExecutable, whose/a viref must be updated (unattached, aka, empty FR)
        /// @param callIdentifier is a symbolic call id which is passed back as-is.
        ///
        /// @return Clone Number
        /// </summary>
        public static int GetCloneNumberForReferencedVIOrClone(LocalNativeExecutableFunction caller, LocalNativeExecutableFunction callee, string callIdentifier)
        {
            // The call identifier must be non-empty because the native side passes it back as-is
            // to identify the call site.
            Verifier.VerifyArgumentIsNotNull(caller, "caller");
            Verifier.VerifyArgumentIsNotNull(callee, "callee");
            Verifier.VerifyArgumentIsNotNullOrEmpty(callIdentifier, "callIdentifier");
            // GetVIReference throws if either function is disposed, so neither can be used after
            // release.
            return NativeExecutionLibrary.Instance.GetCloneNumberForReferencedVIOrClone(caller.GetVIReference(), callee.GetVIReference(), callIdentifier);
        }

        internal VIReference DisavowReference()
        {
            ThrowIfDisposed();
            // The reference is captured and cleared before Dispose so that DisposeCore sees an
            // empty reference and skips closing it. The returned reference is then owned by the
            // caller, who becomes responsible for closing it.
            VIReference viRef = VIReference;
            ClearVIReference();
            Dispose();
            return viRef;
        }

        public void EnableAsyncDispose()
        {
            // Once set, this synchronization mode is passed to CloseVirtualInstrument when
            // disposing; until then the default value of the field is used.
            _disposeSynchronization = Synchronization.Asynchronous;
        }

        protected override void DisposeCore()
        {
            // This runs before the reference is cleared so that a missing target is reported while
            // the object is still intact.
            CheckObjectInvariants();
            // Check that VIReference is not empty because the user
            // could call DisavowReference. In the disavow code, a dispose is called so
            // need to make sure that it doesn't try to close the reference
            // pointed to by the VI.
            if (!NativeExecutableId.IsClone && VIReference != default(VIReference))
            {
                NativeExecutionLibrary.Instance.CloseVirtualInstrument(VIReference, this.RuntimeName, this.LVContext, _disposeSynchronization);
            }
            ClearVIReference();
            base.DisposeCore();
        }

        public void FinishedHighlighting(uint finishedHighlightingOpaqueCookieArg)
        {
            // was the VI destroyed?
            if (VIReference != default(VIReference))
            {
                NativeExecutionLibrary.Instance.FinishedHighlighting(VIReference, finishedHighlightingOpaqueCookieArg);
            }
        }

        public DebugState QueryCurrentDebugState()
        {
            if (VIReference == default(VIReference))
            {
                // A disposed or disavowed function is reported as not debugging rather than
                // querying the native library with an empty reference.
                return DebugState.NotDebugging;
            }

            return NativeExecutionLibrary.Instance.QueryDebugState(VIReference);
        }

        public virtual string PendingNode
        {
            get
            {
                // Unlike most members, this does not check for disposal, so it passes whatever
                // reference is held, possibly an empty one.
                return NativeExecutionLibrary.Instance.GetPendingNode(VIReference);
            }
        }

        public CallStackRuntimeElement GetImmediateCaller()
        {
            IReadOnlyList<CallStackRuntimeElement> callStack = GetCallStack();
            // The current function is the last element of the call stack, so the immediate caller
            // is the one before it. For example, with three entries the caller is at index 1. With
            // zero or one entry there is no caller, and the method returns null.
            if (callStack != null && callStack.Count > 1)
            {
                return callStack.ElementAt(callStack.Count - 2);
            }
            return null;
        }

        public void PauseWhenPossible()
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.SetPaused(VIReference);
        }

        public void Resume()
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.ResumeVirtualInstrument(VIReference);
        }

        public void StepInHack()
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.StepIn(VIReference);
        }

        public void StepOverHack()
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.StepOver(VIReference);
        }

        public virtual bool AddProbe(string node)
        {
            CoreEventSource.Log.CustomTraceEvent("CAR_665737", String.Format("LocalNativeExecutableFunction is adding {0}.", node));
            ThrowIfDisposed();
            var result = NativeExecutionLibrary.Instance.AddProbe(VIReference, node);
            CoreEventSource.Log.CustomTraceEvent("CAR_665737", String.Format("LocalNativeExecutableFunction finish adding {0}.", node));
            return result;
        }

        public virtual bool RemoveProbe(string node)
        {
            ThrowIfDisposed();
            return NativeExecutionLibrary.Instance.RemoveProbe(VIReference, node);
        }

        /// <summary>
        /// Returns a task that can be awaited to notify when the breakpoint has been set.
        /// Currently this awaits for LV host to send back a command for setting a breakpoint. In the future this
        /// command would immediately be sent back from the breakpoint manager. This implementation of this method will change at that future point.
        /// </summary>
        public virtual Task<bool> SetBreakpointAsync(string locationIdentifier)
        {
            ThrowIfDisposed();
            Verifier.VerifyArgumentIsNotNull(locationIdentifier, "locationIdentifier");

            CoreEventSource.Log.CustomTraceEvent("CAR_659959", "Passed the VerifyArgumentIsNotNull call");
            return NativeExecutionLibrary.Instance.SetBreakpointAsync(VIReference, locationIdentifier);
        }

        /// <summary>
        /// Returns a task that can be awaited to notify when the breakpoint has been cleared.
        /// Currently this awaits for LV host to send back a command for clearing a breakpoint. In the future this
        /// command would immediately be sent back from the breakpoint manager. This implementation of this method will change at that future point.
        /// </summary>
        public virtual Task<bool> ClearBreakpointAsync(string locationIdentifier)
        {
            ThrowIfDisposed();
            Verifier.VerifyArgumentIsNotNull(locationIdentifier, "locationIdentifier");
            return NativeExecutionLibrary.Instance.ClearBreakpointAsync(VIReference, locationIdentifier);
        }

        public void SetExecutionHighlighting(bool set)
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.ToggleHighlighting(VIReference, set);
        }

        public void EnableRetainWireValues()
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.EnableRetainWireValues(VIReference);
        }

        public void DisableRetainWireValues()
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.DisableRetainWireValues(VIReference);
        }

        public void ClearSingleStepDebugFlag(string nodeIdentifier)
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.ClearSingleStepDebugFlag(VIReference, nodeIdentifier);
        }

        public string PrecedentNode(string nodeIdentifier)
        {
            ThrowIfDisposed();
            return NativeExecutionLibrary.Instance.PrecedentNode(VIReference, nodeIdentifier);
        }

        public void SetCallerTempBreakpoint()
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.SetCallerTempBreakpoint(VIReference);
        }

        public void RunAndPause(string nodeIdentifier)
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.RunAndPause(VIReference, nodeIdentifier);
        }

        public void ForceStepOverHack()
        {
            ThrowIfDisposed();
            NativeExecutionLibrary.Instance.ForceStepOutDebugging(VIReference);
        }

        protected override void CheckObjectInvariants()
        {
            // Every instance must be hosted by a LocalNativeExecutionTarget. _target is a cast
            // that yields null for other target types, and the recording and call-stack code below
            // dereference it.
            Verifier.VerifyValueIsNotNull(_target, "_target");
            base.CheckObjectInvariants();
        }

        public bool IsRecording { get; private set; }

        public void StartPanelRecording(NationalInstruments.Composition.ICompositionHost host, string logFilePath, PrecisionDateTime timestamp, string[] compiledControlNames, string[] controlNames, RecordCompleteCallback onComplete)
        {
            // Only one recording at a time is expected; starting a second would overwrite
            // _currentCallback while the first may still be pending.
            Log.Assert(1626426840u, !IsRecording, "Starting recording when already recording?!");
            // The wrapper both forwards completion to the caller and resets recording state, so
            // IsRecording returns to false only once the native side reports completion, or on the
            // failure path below. Holding it in a field keeps the delegate reachable while native
            // code may still call it, and clearing the field afterwards releases it.
            _currentCallback = (logFileName, logFileLength) =>
            {
                onComplete(logFileName, logFileLength);
                this.IsRecording = false;
                _currentCallback = null; // free the callback so c# doesn't get confused. keep the pointer only valid while we need it.
            };
            // Recording counts as started only when the native call returns NoError.
            IsRecording = NativeExecutionLibrary.Instance.StartPanelRecording(host, VIReference, logFilePath, timestamp,
                compiledControlNames, controlNames, _currentCallback, _target.Marshaler) == MgErr.NoError;
            if (!IsRecording)
            {
                // When the native start call fails, the completion wrapper is invoked directly
                // with a zero pointer and zero length, so the caller's onComplete still runs
                // exactly once and the field is cleared. Callers must accept a zero log file name
                // and length as "nothing was recorded".
                _currentCallback(IntPtr.Zero, 0); // enqueue a message even if we didn't get the recording started
            }
        }

        public void StopPanelRecording()
        {
            NativeExecutionLibrary.Instance.StopPanelRecording(VIReference);
            // StopPanelRecording does not clear IsRecording itself; the assertion relies on the
            // completion callback having already run by the time the native stop call returns.
            Log.Assert(466066415u, !IsRecording, "why do we think we are still recording?");
        }

        protected override NativeExecutableId CallStackEntryToNativeExecutableId(CallStackEntry entry)
        {
            // Runtime VI names are converted back to editor names using this target's name, so the
            // id matches the one the editor uses for the same VI.
            return new NativeExecutableId(ExtendedQualifiedNameHelper.RuntimeNameToEditorName(entry.VIName, _target.TargetName), entry.CloneNumber, LVContext, entry.CompiledComponentName);
        }
    }
}
