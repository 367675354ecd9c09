/*
 * Binds managed delegates to functions exported by a native execution library and wraps them in
 * methods that open, reload and close executing VIs and classes, load interactive components,
 * allocate and dispose contexts, read debug maps, drive pausing, stepping, breakpoints, probes and
 * highlighting, and register managed callbacks. One lazily built instance resolves all the exports
 * in its constructor. The wrappers then either call the bound delegate directly on the caller's
 * thread, or route it through MainNativeThreadDispatcher. That routing is synchronous with Invoke
 * or InvokeIfNecessary, or queued with the BeginInvoke variants, whose native result never reaches
 * the caller. Direct calls are wrapped so that a managed exception raised during the call is
 * reported to Log and rethrown. Native buffers from the debug-map, error-message, TDR and XML
 * readers are copied into managed values and then released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.LabVIEW.CodeArtifacts;
using NationalInstruments.LabVIEW.SourceServices;
using NationalInstruments.Restricted.NativeTarget;
using NationalInstruments.Restricted.NativeTarget.Runtime;
using NationalInstruments.Verification;
using NativeHandle = System.IntPtr;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Marshaling;
using NationalInstruments.Restricted.NativeTarget.EventTracing;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Talks to C++ execution framework code in the form of "ExDlls"
    /// </summary>
    public sealed class NativeExecutionLibrary : NativeRuntimeExecutionLibrary
    {
        #region Entry Point Delegate Fields

        /// <summary>
        /// Each field holds a delegate that the constructor binds to one native export. These five
        /// share GetDebugMapsDelegate because their exports take the same arguments: a flattened VI
        /// in, and an int count and buffer pointer out. The export name passed to LoadFunction, not
        /// the field name, decides which map each one returns.
        /// </summary>
        private GetDebugMapsDelegate _getSourceUidToStringIdentifier;
        private GetDebugMapsDelegate _getSignalUidToWireInfo;
        private GetDebugMapsDelegate _getNodeAfterDebugIndexToNodeUid;
        private GetDebugMapsDelegate _getUidToBeforeDebugIndex;
        private GetDebugMapsDelegate _getSignalDebugIndexToSignalInfo;
        private GetPendingNodeDelegate _getPendingNode;
        private GetThreadCallerVIReferenceDelegate _getThreadCallerVIReference;
        private ToggleHiliteDelegate _toggleHilite;
        private GetErrorMessageDelegate _getErrorMessage;
        /// <summary>
        /// Bound to the resume export; ResumeVirtualInstrument only queues it, so the caller never
        /// sees its MgErr.
        /// </summary>
        private ResumeVirtualInstrumentDelegate _resumeVirtualInstrument;
        private QueryDebugStateDelegate _queryDebugState;
        private LoadInteractiveComponentDelegate _loadInteractiveComponent;
        private UnloadInteractiveComponentDelegate _unloadInteractiveComponent;
        private ReloadInteractiveComponentDelegate _reloadInteractiveComponent;
        private LoadClassDelegate _loadClass;
        private UnloadClassDelegate _unloadClass;
        private OpenVirtualInstrumentDelegate _openVirtualInstrument;
        /// <summary>
        /// The open, reload and close delegates all work on VIReference values, and reload returns
        /// a new reference that callers are given in place of the old one.
        /// </summary>
        private ReloadVirtualInstrumentDelegate _reloadVirtualInstrument;
        private CloseVirtualInstrumentDelegate _closeVirtualInstrument;
        /// <summary>
        /// Allocate and dispose work as a pair on NativeLVContext handles; AllocateLVContext
        /// rejects a zero handle before returning it.
        /// </summary>
        private AllocateLVContextDelegate _allocateLVContext;
        private DisposeLVContextDelegate _disposeLVContext;
        private RegisterShowNodeCallbackDelegate _registerShowNodeCallback;
        private RegisterLogOutputMessageCallbackDelegate _registerLogOutputMessageCallback;
        private RegisterStartHilitingCallbackDelegate _registerStartHilitingCallback;
        private RegisterProbeDataAvailableCallbackDelegate _registerProbeDataAvailableCallback;
        private RegisterIsInByreferenceComponentCallbackDelegate _registerIsInByReferenceComponentCallback;
        private SetBreakpointDelegate _setBreakpoint;
        private ClearBreakpointDelegate _clearBreakpoint;
        /// <summary>
        /// The mark and unmark exports are called directly on the caller's thread by AddProbe and
        /// RemoveProbe, not through the dispatcher.
        /// </summary>
        private MarkSignalProbedDelegate _addProbe;
        private UnmarkSignalProbedDelegate _removeProbe;
        private SetRetainWireValuesDelegate _setRetainWireValues;
        private ClearSingleStepDebugFlagDelegate _clearSingleStepDebugFlag;
        private SetCallerTempBreakpointDelegate _setCallerTempBreakpoint;
        private FinishedHilitingDelegate _finishedHiliting;
        private StepInDelegate _stepIn;
        private StepOverDelegate _stepOver;
        private PrecedentNodeDelegate _precedentNode;
        private SetPausedDelegate _setPaused;
        private RunAndPauseDelegate _runAndPause;
        private AddSimulationDelegate _addSimulation;
        private CheckHostAndCleanupSharedResourcesDelegate _checkHostAndCleanupSharedResourcesDelegate;
        private SetSimulationIdForVIDelegate _setSimulationIdForVI;
        private GetSimulationIdForVIDelegate _getSimulationIdForVI;
        private NCGForceStepOutDebuggingDelegate _forceStepOutDebugging;
        private NCGFlattenTdrDataDelegate _flattenTdrData;
        private NCGFreeTdrDataBufferDelegate _freeTdrDataBuffer;
        private NCGRegisterContextLogEntryCallback _registerContextLogEntryCallback;
        private NCGGetCloneNumberForReferencedVIOrCloneDelegate _getCloneNumberForReferencedVIOrClone;
        /// <summary>
        /// These three fields are static, yet they are assigned by the instance initializer. With
        /// the constructor private and only called from the Lazy factory, they are set exactly
        /// once, when Instance is first read.
        /// </summary>
        private static StartPanelRecordingDelegate _startRecording;
        private static StopPanelRecordingDelegate _stopRecording;
        private static FpgaGetActiveSimIDDelegate _FpgaGetActiveSimIDDelegate;
        private UnloadSharedLibraryDelegate _unloadSharedLibrary;
        private ReloadSharedLibraryDelegate _reloadSharedLibrary;
        private SetExtFuncExceptionCatchingModeDelegate _setExtFuncExceptionCatchingMode;
        private UnflattenLVXmlDelegate _unflattenLVXml;
        private RegisterVIServerCallbacksDelegate _registerVIServerCallbacks;
        private SetGetProjectPathCallback _setGetProjectPathCallback;
        private SetGetComponentPathCallback _setGetComponentPathCallback;
        private RegisterGetQualifiedTargetNameCallbackDelegate _registerGetQualifiedTargetNameCallback;

        #endregion

        #region Factory

        /// <summary>
        /// A Lazy&lt;T&gt; built with only a factory uses ExecutionAndPublication mode, so
        /// concurrent first reads of Instance run the constructor once. If the constructor throws
        /// while resolving an export, Lazy caches that exception and rethrows it on every later
        /// read.
        /// </summary>
        private static Lazy<NativeExecutionLibrary> _lazyNativeExecutionLibrary =
            new Lazy<NativeExecutionLibrary>(() => new NativeExecutionLibrary());

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        public static NativeExecutionLibrary Instance
        {
            // Reading Value runs the constructor on first use, so every native export is resolved
            // before any wrapper method can be reached.
            get => _lazyNativeExecutionLibrary.Value;
        }

        /// <summary>
        /// Verifies the library has been loaded.
        /// </summary>
        /// <exception cref="AssertionFailedException">
        /// Execution library not loaded.
        /// </exception>
        /// <remarks>
        /// This is a tripwire for code that only makes sense if a NativeExecutionLibrary was loaded
        /// (as opposed to using a dummy implementation of the library)
        /// </remarks>
        public static void VerifyLoaded()
        {
            // Reading Instance forces the lazy construction, so a failure while resolving exports
            // surfaces here as the constructor's exception.
            Instance.Log.Assert(3599112667u, Instance != null, "Execution library not loaded");
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so Instance is the only way to get the library; all export resolution happens
        /// here, before the object is handed to any caller.
        /// </summary>
        private NativeExecutionLibrary()
        {
            InitializeEntryPointDelegates();
        }

        #endregion

        #region Initialize EntryPoint Delegates
        /// <summary>
        /// Initializes delegates to call each of the exported dll entry points
        /// </summary>
        private void InitializeEntryPointDelegates()
        {
            // The debugging exports are resolved in a separate helper first; every other export
            // follows below, each looked up by its exact exported name.
            InitializeDebuggingDelegates();
            _getThreadCallerVIReference = NativeInstance.LoadFunction<GetThreadCallerVIReferenceDelegate>("NCGGetThreadCallerVIReference");
            _getErrorMessage = NativeInstance.LoadFunction<GetErrorMessageDelegate>("NCGGetErrorMessage");
            _loadInteractiveComponent = NativeInstance.LoadFunction<LoadInteractiveComponentDelegate>("NCGLoadInteractiveComponent");
            _unloadInteractiveComponent = NativeInstance.LoadFunction<UnloadInteractiveComponentDelegate>("NCGUnloadInteractiveComponent");
            _reloadInteractiveComponent = NativeInstance.LoadFunction<ReloadInteractiveComponentDelegate>("NCGReloadInteractiveComponent");
            _loadClass = NativeInstance.LoadFunction<LoadClassDelegate>("NCGLoadClass");
            _unloadClass = NativeInstance.LoadFunction<UnloadClassDelegate>("NCGUnloadClass");
            _openVirtualInstrument = NativeInstance.LoadFunction<OpenVirtualInstrumentDelegate>("NCGOpenVirtualInstrument");
            _reloadVirtualInstrument = NativeInstance.LoadFunction<ReloadVirtualInstrumentDelegate>("NCGReloadVirtualInstrument");
            _closeVirtualInstrument = NativeInstance.LoadFunction<CloseVirtualInstrumentDelegate>("NCGCloseVirtualInstrument");
            _registerLogOutputMessageCallback =
                NativeInstance.LoadFunction<RegisterLogOutputMessageCallbackDelegate>("NCGRegisterLogOutputMessageCallback");
            _registerIsInByReferenceComponentCallback =
                NativeInstance.LoadFunction<RegisterIsInByreferenceComponentCallbackDelegate>("NCGRegisterIsInByReferenceComponentCallback");
            // The export bound here is NCGSetVIServerCallbacks, although the field and wrapper say
            // Register; the string is what decides the binding.
            _registerVIServerCallbacks =
                NativeInstance.LoadFunction<RegisterVIServerCallbacksDelegate>("NCGSetVIServerCallbacks");
            _allocateLVContext = NativeInstance.LoadFunction<AllocateLVContextDelegate>("NCGAllocateLVContext");
            _disposeLVContext = NativeInstance.LoadFunction<DisposeLVContextDelegate>("NCGDisposeLVContext");

            // The exported name spells VIorClone with a lowercase "or", unlike the delegate type,
            // so the string has to stay exactly as the native library exports it.
            _getCloneNumberForReferencedVIOrClone = NativeInstance.LoadFunction<NCGGetCloneNumberForReferencedVIOrCloneDelegate>("NCGGetCloneNumberForReferencedVIorClone");



            _registerContextLogEntryCallback = NativeInstance.LoadFunction<NCGRegisterContextLogEntryCallback>("NCGRegisterContextLogEntryCallback");

            _flattenTdrData = NativeInstance.LoadFunction<NCGFlattenTdrDataDelegate>("NCGFlattenTdrData");
            _freeTdrDataBuffer = NativeInstance.LoadFunction<NCGFreeTdrDataBufferDelegate>("NCGFreeTdrDataBuffer");

            _getSourceUidToStringIdentifier = NativeInstance.LoadFunction<GetDebugMapsDelegate>("NCGGetSourceUidToStringIdentifier");

            _getSignalUidToWireInfo = NativeInstance.LoadFunction<GetDebugMapsDelegate>("NCGGetSignalUidToWireInfo");

            // The recording delegates are static fields, so this assignment sets them for the
            // whole class rather than for this instance only.
            _startRecording = NativeInstance.LoadFunction<StartPanelRecordingDelegate>("NCGStartPanelRecording");
            _stopRecording = NativeInstance.LoadFunction<StopPanelRecordingDelegate>("NCGStopPanelRecording");


            _unloadSharedLibrary = NativeInstance.LoadFunction<UnloadSharedLibraryDelegate>("NCGUnloadSharedLibrary");
            _reloadSharedLibrary = NativeInstance.LoadFunction<ReloadSharedLibraryDelegate>("NCGReloadSharedLibrary");

            // This export and the simulation exports below carry no NCG prefix, so their names are
            // matched exactly as written.
            _setExtFuncExceptionCatchingMode = NativeInstance.LoadFunction<SetExtFuncExceptionCatchingModeDelegate>("SetExtFuncExceptionCatchingMode");

            _setGetProjectPathCallback = NativeInstance.LoadFunction<SetGetProjectPathCallback>("NCGSetGetProjectPathCallback");
            _setGetComponentPathCallback = NativeInstance.LoadFunction<SetGetComponentPathCallback>("NCGSetGetComponentPathCallback");
            _registerGetQualifiedTargetNameCallback =
                NativeInstance.LoadFunction<RegisterGetQualifiedTargetNameCallbackDelegate>(
                    "NCGRegisterGetQualifiedTargetNameCallback");

            _unflattenLVXml = NativeInstance.LoadFunction<UnflattenLVXmlDelegate>("NCGUnflattenLVXML");
            _addSimulation = NativeInstance.LoadFunction<AddSimulationDelegate>("AddSimulation");
            _setSimulationIdForVI = NativeInstance.LoadFunction<SetSimulationIdForVIDelegate>("SetSimulationIDForVI");
            _checkHostAndCleanupSharedResourcesDelegate = NativeInstance.LoadFunction<CheckHostAndCleanupSharedResourcesDelegate>("NextGen_CheckHostAndCleanupSharedResources");
            _getSimulationIdForVI = NativeInstance.LoadFunction<GetSimulationIdForVIDelegate>("GetSimulationIDForVI");
            _FpgaGetActiveSimIDDelegate = NativeInstance.LoadFunction<FpgaGetActiveSimIDDelegate>("FpgaGetActiveSimID");
        }

        /// <summary>
        /// Resolves the exports for pausing, running to a node, stepping, breakpoints, probes,
        /// retained wire values and highlighting, plus three of the five debug-map readers. The
        /// other two readers are bound in InitializeEntryPointDelegates.
        /// </summary>
        private void InitializeDebuggingDelegates()
        {
            _registerShowNodeCallback = NativeInstance.LoadFunction<RegisterShowNodeCallbackDelegate>("NCGRegisterShowNodeCallback");

            _queryDebugState = NativeInstance.LoadFunction<QueryDebugStateDelegate>("NCGQueryDebugState");

            _getNodeAfterDebugIndexToNodeUid = NativeInstance.LoadFunction<GetDebugMapsDelegate>("NCGGetNodeAfterDebugIndexToNodeUid");
            _getUidToBeforeDebugIndex = NativeInstance.LoadFunction<GetDebugMapsDelegate>("NCGGetUidToBeforeDebugIndex");
            _getSignalDebugIndexToSignalInfo = NativeInstance.LoadFunction<GetDebugMapsDelegate>("NCGGetSignalDebugIndexToSignalInfo"); 

            _getPendingNode = NativeInstance.LoadFunction<GetPendingNodeDelegate>("NCGGetPendingNode");
            _precedentNode = NativeInstance.LoadFunction<PrecedentNodeDelegate>("NCGPrecedentNode");

            _setPaused = NativeInstance.LoadFunction<SetPausedDelegate>("NCGSetPaused");
            _runAndPause = NativeInstance.LoadFunction<RunAndPauseDelegate>("NCGRunAndPause");
            _resumeVirtualInstrument = NativeInstance.LoadFunction<ResumeVirtualInstrumentDelegate>("NCGResumeVirtualInstrument");
            _clearSingleStepDebugFlag = NativeInstance.LoadFunction<ClearSingleStepDebugFlagDelegate>("NCGClearSingleStepDebugFlag");
            _stepIn = NativeInstance.LoadFunction<StepInDelegate>("NCGStepIn");
            _stepOver = NativeInstance.LoadFunction<StepOverDelegate>("NCGStepOver");
            _forceStepOutDebugging = NativeInstance.LoadFunction<NCGForceStepOutDebuggingDelegate>("NCGForceStepOutDebugging");

            _setBreakpoint = NativeInstance.LoadFunction<SetBreakpointDelegate>("NCGSetBreakpoint");
            _clearBreakpoint = NativeInstance.LoadFunction<ClearBreakpointDelegate>("NCGClearBreakpoint");
            _setCallerTempBreakpoint = NativeInstance.LoadFunction<SetCallerTempBreakpointDelegate>("NCGSetCallerTempBreakpoint");

            _addProbe = NativeInstance.LoadFunction<MarkSignalProbedDelegate>("NCGMarkSignalProbed");
            _removeProbe = NativeInstance.LoadFunction<UnmarkSignalProbedDelegate>("NCGUnmarkSignalProbed");
            _registerProbeDataAvailableCallback = NativeInstance.LoadFunction<RegisterProbeDataAvailableCallbackDelegate>("NCGRegisterProbeDataAvailableCallback");

            _setRetainWireValues = NativeInstance.LoadFunction<SetRetainWireValuesDelegate>("NCGSetRetainWireValues");

            _registerStartHilitingCallback = NativeInstance.LoadFunction<RegisterStartHilitingCallbackDelegate>("NCGRegisterStartHilitingCallback");
            _toggleHilite = NativeInstance.LoadFunction<ToggleHiliteDelegate>("NCGToggleHilite");
            _finishedHiliting = NativeInstance.LoadFunction<FinishedHilitingDelegate>("NCGFinishedHiliting");
        }
        #endregion // Initialize EntryPoint Delegates

        #region Execution Function Implementations

        /// <summary>
        /// Creates executing VI from the given flattened VI buffer.
        /// </summary>
        /// <param name="flattenedVI">The flattened VI object.</param>
        /// <param name="viName">Name of the vi.</param>
        /// <param name="containingContext">The containing context.</param>
        /// <returns>A reference to the executing VI</returns>
        internal VIReference OpenVirtualInstrument(Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI,
                string viName, NativeLVContext containingContext)
        {
            // The open is logged before the native call, so the trace records the attempt even if
            // the dispatch throws. The delegate and its three arguments go to
            // MainNativeThreadDispatcher.Invoke, and the returned object is cast back to
            // VIReference.
            NativeTargetEventSource.Log.NcgOpenVirtualInstrument(viName, containingContext);
            return (VIReference)MainNativeThreadDispatcher.Invoke(
                PlatformDispatcher.AsyncOperationAlwaysValid, _openVirtualInstrument, flattenedVI, viName, containingContext);
        }

        internal TypeReference LoadClass(Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedClass,
            string className, NativeLVContext context)
        {
            NativeTargetEventSource.Log.NcgLoadClass(className, context);
            TypeReference result = default(TypeReference);
            // Wrapping the call in a closure lets the native TypeReference land in a typed local
            // instead of coming back as an object to cast. result is read only after Invoke
            // returns, so this relies on Invoke having run the action by then.
            Action action = () => { result = _loadClass(flattenedClass, className, context); };
            MainNativeThreadDispatcher.Invoke(PlatformDispatcher.AsyncOperationAlwaysValid, action);
            return result;
        }

        internal MgErr UnloadClass(string className, NativeLVContext context)
        {
            NativeTargetEventSource.Log.NcgUnloadClass(className, context);
            MgErr result = default(MgErr);
            // Same closure pattern as LoadClass. The MgErr is returned rather than thrown, so a
            // failed unload has to be checked by the caller.
            Action action = () => { result = _unloadClass(className, context); };
            MainNativeThreadDispatcher.Invoke(PlatformDispatcher.AsyncOperationAlwaysValid, action);
            return result;
        }

        internal ExecutableComponentToken LoadInteractiveComponent(NativeLVContext containingContext, QualifiedName targetName, string componentName,
            string componentPath, string[] encodedMemberNames, string[] encodedTopLevelMemberNames, string[] encodedExportedMemberNames)
        {
            // Every name array is passed right after its Length because the native signature takes
            // a separate count before each array. A null array fails on the Length read before any
            // native call is made. The load is logged afterwards so the returned token can be
            // recorded with it.
            var result = (ExecutableComponentToken)MainNativeThreadDispatcher.Invoke(
                PlatformDispatcher.AsyncOperationAlwaysValid, _loadInteractiveComponent, containingContext,
                componentName, componentPath, encodedMemberNames.Length, encodedMemberNames,
                encodedTopLevelMemberNames.Length, encodedTopLevelMemberNames,
                encodedExportedMemberNames.Length, encodedExportedMemberNames);
            NativeTargetEventSource.Log.NcgLoadInteractiveComponent(componentName, result, containingContext);
            return result;
        }
        internal MgErr UnloadInteractiveComponent(NativeLVContext containingContext, ExecutableComponentToken componentToken)
        {
            NativeTargetEventSource.Log.NcgUnloadInteractiveComponent(componentToken, containingContext);
            // Logged before the call so the token being released is on record even if the unload
            // fails; the MgErr is handed back unthrown.
            return (MgErr)MainNativeThreadDispatcher.Invoke(PlatformDispatcher.AsyncOperationAlwaysValid,
                _unloadInteractiveComponent, containingContext, componentToken);
        }

        internal ExecutableComponentToken ReloadInteractiveComponent(NativeLVContext containingContext, ExecutableComponentToken componentToken,
            QualifiedName targetName, string componentName, string componentPath, string[] encodedMemberNames,
            string[] encodedTopLevelMemberNames, string[] encodedExportedMemberNames)
        {
            // The old token and the full member lists are passed again. The returned token, not
            // the one passed in, is what this method logs as reloaded and returns, so callers that
            // keep tokens should replace the old one with it.
            ExecutableComponentToken reloadedComponentToken = (ExecutableComponentToken)MainNativeThreadDispatcher.Invoke(
                    PlatformDispatcher.AsyncOperationAlwaysValid, _reloadInteractiveComponent, containingContext,
                    componentToken, componentName, componentPath, encodedMemberNames.Length, encodedMemberNames,
                    encodedTopLevelMemberNames.Length, encodedTopLevelMemberNames,
                    encodedExportedMemberNames.Length, encodedExportedMemberNames
                    );
            NativeTargetEventSource.Log.NcgReloadInteractiveComponent(componentName, componentToken, reloadedComponentToken, containingContext);
            return reloadedComponentToken;
        }

        internal NativeLVContext AllocateLVContext(string projectGuid)
        {
            // The result is checked for a zero handle. A zero context raises an InvalidOperation
            // exception through Verifier before the allocation is logged, so only successful
            // allocations reach the trace.
            var result = (NativeLVContext)MainNativeThreadDispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, _allocateLVContext, projectGuid);
            Verifier.Verify(result.Value, result.Value != NativeHandle.Zero, ExceptionGenerator.InvalidOperation, "FFRT somehow failed to allocate context");
            NativeTargetEventSource.Log.NcgAllocateLVContext(projectGuid, result);
            return result;
        }

        internal void DisposeLVContext(NativeLVContext context)
        {
            // The disposal is only queued, so this method can return before the native context is
            // gone. The caller must stop using context once this is called. The MgErr from the
            // native dispose is dropped inside the lambda, so a failed dispose cannot be seen
            // here.
            NativeTargetEventSource.Log.NcgDisposeLVContext(context);
            // Call to MainNativeThreadDispatcher should use invoke instead of begininvoke according to ncgcallback requierement, but we must use BeginInvokeIfNecessary to prevent deadlock
            MainNativeThreadDispatcher.BeginInvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, () =>
            {
                _disposeLVContext(context);
            }, "DisposeLVContext");
        }

        /// <summary>
        /// Reloads the given VI with the given flattened VI object
        /// </summary>
        /// <param name="viReference">The reference to load the given VI at</param>
        /// <param name="flattenedVI">The flattened VI object</param>
        /// <returns>A reference to the executing VI</returns>
        internal VIReference ReloadVirtualInstrument(VIReference viReference, Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI)
        {
            // Being on the dispatcher thread is reported through Log.ReportError, not returned
            // from, so the reload below is still attempted after the report.
            if (MainNativeThreadDispatcher.CheckAccess())
            {
                Log.ReportError(
                    1350215704u,
                    "Should not call ReloadVirtualInstrument while already in UI thread.");
            }
            // The native side returns the reference for the reloaded VI. Both the incoming and the
            // returned reference are logged so they can be matched up.
            var result = (VIReference)MainNativeThreadDispatcher.Invoke(PlatformDispatcher.AsyncOperationAlwaysValid, 
                                                        _reloadVirtualInstrument, viReference, flattenedVI);

            NativeTargetEventSource.Log.NcgReloadVirtualInstrument(viReference, result);
            return result;
        }

        /// <summary>
        /// Closes the given Executing VI reference. The VI will be inaccessible afterwards.
        /// </summary>
        /// <param name="viReference">The reference to execute</param>
        [Obsolete("This method is obsolete because it does not correctly dispose of clones. Don't directly call CloseVirtualInstrument, it should only be called from Dispose.")]
        public void CloseVirtualInstrument(VIReference viReference)
        {
            if (MainNativeThreadDispatcher.CheckAccess())
            {
                Log.ReportError(
                   0u,
                   "Should not call CloseVirtualInstrument while already in UI thread.");
            }

            NativeTargetEventSource.Log.NcgCloseVirtualInstrument(viReference, Runtime.Synchronization.WaitForCompletion);
            // Only the given reference is closed, with no pass over its clones; the internal
            // overload below adds that pass. The close runs synchronously through
            // InvokeIfNecessary.
            Action<VIReference> action = (VIReference reference) =>
            {
                _closeVirtualInstrument(reference);
            };
            MainNativeThreadDispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, action, viReference);
        }

        /// <summary>
        /// Closes every clone of the VI and then the VI itself. Depending on synchronization, the
        /// caller either waits for that to finish or only queues it.
        /// </summary>
        internal void CloseVirtualInstrument(VIReference viReference, string runtimeName, NativeLVContext context, Synchronization synchronization)
        {
            // DSREP and debugserver will call this method from non-UI thread.
            // Don't call this method from UI thread
            if (MainNativeThreadDispatcher.CheckAccess())
            {
                Log.ReportError(
                    3904528642u,
                   "Should not call CloseVirtualInstrument while already in Native UI thread.");
            }

            NativeTargetEventSource.Log.NcgCloseVirtualInstrument(viReference, synchronization);
            Action closeFunc = () =>
            {
                // GetAllClones is called inside the closure, so when the work is queued, the clone
                // list is read when the work runs, not when this method is called.
                foreach (var clone in GetAllClones(runtimeName, context))
                {
                    // Clones whose reference is VIReference.Zero are skipped, so entries without a
                    // native VI are never passed to the native close.
                    if (clone.VIReference != VIReference.Zero)
                    {
                        _closeVirtualInstrument(clone.VIReference);
                    }
                }
                // The VI itself is closed only after the loop over its clones, inside the same
                // dispatcher callback.
                _closeVirtualInstrument(viReference);
            };
            // WaitForCompletion blocks the caller until the clones and the VI are closed. Any
            // other value queues the same work and returns at once, so the caller cannot tell when
            // the VI is gone.
            if (synchronization == Runtime.Synchronization.WaitForCompletion)
            {
                MainNativeThreadDispatcher.InvokeIfNecessary(
                    PlatformDispatcher.AsyncOperationAlwaysValid, closeFunc, "CloseVirtualInstrument");
            }
            else
            {
                MainNativeThreadDispatcher.BeginInvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, () =>
                {
                    closeFunc();
                }, "CloseVirtualInstrument");
            }
        }

        /// <summary>
        /// Non-blocking call that resumes the given VI. If the VI is not paused, does nothing.
        /// </summary>
        /// <param name="viReference">The reference to execute</param>
        public void ResumeVirtualInstrument(VIReference viReference)
        {
            NativeTargetEventSource.Log.NcgResumeVirtualInstrument(viReference);
            // The MgErr from the native resume goes to BeginInvokeLogMgErr along with the export
            // name instead of back to the caller, and this method returns without waiting for the
            // VI to resume.
            MainNativeThreadDispatcher.BeginInvokeLogMgErr(
                "NCGResumeVirtualInstrument", PlatformDispatcher.AsyncOperationAlwaysValid, () => _resumeVirtualInstrument(viReference));
        }

        public MgErr StartPanelRecording(ICompositionHost host, VIReference viReference, string logPath,
            PrecisionDateTime timestamp,
            string[] compiledControlNames, string[] controlNames, RecordCompleteCallback recordComplete,
            NativeMarshal marshaler)
        {
            // The timestamp reaches native code by pointer, so it is first written into a 16-byte
            // unmanaged block. The handle starts at Zero so the finally block can tell whether
            // that block was ever allocated.
            NativeHandle timeStampHandle = NativeHandle.Zero;
            try
            {
                // AllocHGlobal throws OutOfMemoryException when it cannot allocate, leaving the
                // handle at Zero so that nothing is freed.
                timeStampHandle = Marshal.AllocHGlobal(16);
                var serializer = host.GetSharedExportedValue<IJsonTypeSerialization>();
                // A native description of the Timestamp type is built with the host's JSON type
                // serializer. It is disposed right after the write, since only its TdrPointer is
                // needed to lay the value out in the block.
                using (var tsType = NativeDataType.FromNIType(PFTypes.Timestamp, serializer, this))
                {
                    marshaler.Write(timeStampHandle, tsType.TdrPointer, timestamp);
                }
                // Both name arrays travel with the single count taken from
                // compiledControlNames.Length, so controlNames is expected to have the same length
                // and order. The call runs directly on the caller's thread.
                return _startRecording(viReference, logPath, timeStampHandle, compiledControlNames,
                    controlNames, compiledControlNames.Length, recordComplete);
            }
            catch (Exception e)
            {
                // A managed exception from writing the timestamp or from the call is reported and
                // rethrown unchanged, and the finally block still frees the timestamp block.
                Log.ReportError(
                   267310551u, e,
                   NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            finally
            {
                // The block is freed on success and on failure alike, so the native function must
                // not hold on to the timestamp pointer after it returns.
                if (timeStampHandle != NativeHandle.Zero)
                {
                    Marshal.FreeHGlobal(timeStampHandle);
                }
            }
        }

        public void StopPanelRecording(VIReference viReference)
        {
            try
            {
                // Called directly without the dispatcher. The MgErr from the native stop is not
                // used, so only managed exceptions show up here.
                _stopRecording(viReference);
            }
            catch (Exception e)
            {
                Log.ReportError(
                   2908141160u, e,
                   NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        public DebugState QueryDebugState(VIReference viReference)
        {
            int resultState = 0;
            MgErr err;

            try
            {
                // resultState starts at zero so it is definitely assigned. After the call, a
                // non-NoError MgErr throws through ThrowIfError, and only a successful call's int
                // is cast to DebugState.
                err = _queryDebugState(viReference, out resultState);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    518993771u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }

            err.ThrowIfError("NCGQueryDebugState");
            return (DebugState)resultState;
        }

        /// <summary>
        /// Runs one debug-map reader against a compiled VI. size and inPointers are in-out: the
        /// reader sets the element count and a pointer to the buffer it allocated. A managed
        /// exception from the call is logged and rethrown, while a native error comes back as the
        /// MgErr for the caller to test.
        /// </summary>
        private MgErr ExtractDebugInfoFromCompiledVI(Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI, GetDebugMapsDelegate func, ref IntPtr inPointers, ref int size)
        {
            try
            {
                return func(flattenedVI, ref size, ref inPointers);
            }
            catch (Exception e)
            {
                Log.ReportError(
                   2365331705u, e,
                   NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        private void DeserializeDebugInfo(IntPtr inPointers, int size, Action<int[], int> deserializeAction)
        {
            // Copies size ints out of the native buffer and lets the caller's action build its map
            // from that managed copy. The native buffer is then freed with FreeCoTaskMem, which
            // requires the native side to have allocated it with the COM task allocator.
            var outPointers = new int[size];
            Marshal.Copy(inPointers, outPointers, 0, size);
            deserializeAction(outPointers, size);
            Marshal.FreeCoTaskMem(inPointers);
        }

        /// <summary>
        /// Builds a map from source uid to string identifier, where the uid is the position in the
        /// native array. For example, three pointers to "a", "b" and "c" give Uid(0)→"a",
        /// Uid(1)→"b" and Uid(2)→"c". A native error or a size of zero yields an empty dictionary,
        /// and nothing is freed.
        /// </summary>
        internal IDictionary<Restricted.NativeTarget.Uid, string> GetSourceUidToStringIdentifier(Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI)
        {
            int size = 0;
            IntPtr inPointers = new IntPtr();

            IDictionary<Restricted.NativeTarget.Uid, string> sourceUidToString = new Dictionary<Restricted.NativeTarget.Uid, string>();
            if (ExtractDebugInfoFromCompiledVI(flattenedVI, _getSourceUidToStringIdentifier, ref inPointers, ref size) == MgErr.NoError && size > 0)
            {
                // This buffer holds string pointers, not ints, so it is copied as pointer-sized
                // values here instead of going through DeserializeDebugInfo.
                var strPointers = new NativeHandle[size];
                Marshal.Copy(inPointers, strPointers, 0, size);
                for (int index = 0; index < size; ++index)
                {
                    sourceUidToString[new Restricted.NativeTarget.Uid(index)] = Utf8Marshaler.NativeToString(strPointers[index]);
                    // Each string is freed right after it is converted. The pointer array itself
                    // is freed only after the loop, so it stays readable while its entries are
                    // released.
                    Marshal.FreeCoTaskMem(strPointers[index]);
                }
                Marshal.FreeCoTaskMem(inPointers);
            }

            return sourceUidToString;
        }

        internal IDictionary<Restricted.NativeTarget.Uid, WireInfo> GetSignalUidToWireInfo(Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI)
        {
            IDictionary<Restricted.NativeTarget.Uid, WireInfo> pairs = new Dictionary<Restricted.NativeTarget.Uid, WireInfo>();
            IntPtr inPointers = new IntPtr();
            int size = 0;
            // This function returns signalUid, signalOriginUid, and split wire source count, following N this kind of signaluids.
            if (ExtractDebugInfoFromCompiledVI(flattenedVI, _getSignalUidToWireInfo, ref inPointers, ref size) == MgErr.NoError && size > 0)
            {
                DeserializeDebugInfo(inPointers, size, (outPointers, l) =>
                {
                    // Each record in the buffer is variable length: signal uid, origin uid, a
                    // count N, then N incoming signal uids, so a record takes 3 + N ints. For
                    // example, the ints [9, 7, 2, 11, 12, 10, 8, 0] give two records: signal 9
                    // from origin 7 with inputs 11 and 12, then signal 10 from origin 8 with no
                    // inputs. The index advances by the record length, not by a fixed stride.
                    for (int index = 0; index < l; )
                    {
                        // The first int of a record is the signal uid used as the dictionary key
                        // and the second is the origin uid. This order must match what the native
                        // side writes.
                        var signalUid = new Restricted.NativeTarget.Uid(outPointers[index]);
                        var signalOriginUid = new Restricted.NativeTarget.Uid(outPointers[index + 1]);
                        var splitWireCount = outPointers[index + 2];
                        List<Restricted.NativeTarget.Uid> inSignalUids = new List<Restricted.NativeTarget.Uid>();

                        for (int i = 0; i < splitWireCount; ++i)
                        {
                            inSignalUids.Add(new Restricted.NativeTarget.Uid(outPointers[index + 3 + i]));
                        }

                        var wireInfo = new WireInfo(signalOriginUid, inSignalUids);

                        // A repeated signal uid overwrites the earlier record through the indexer,
                        // so the last record for a uid wins instead of throwing as Add would.
                        pairs[signalUid] = wireInfo;
                        index = index + 3 + splitWireCount;
                    }
                });
            }
            return pairs;
        }

        /// <summary>
        /// Reads one int per node: the array position is the after-debug index and the value is the
        /// node uid. For example, ints [42, 17] give DebugIndex(0)→Uid(42) and
        /// DebugIndex(1)→Uid(17). An error or a zero size gives an empty map.
        /// </summary>
        internal IDictionary<Runtime.DebugIndex, Restricted.NativeTarget.Uid> GetNodeAfterDebugIndexToNodeUid(
            Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI)
        {
            IDictionary<Runtime.DebugIndex, Restricted.NativeTarget.Uid> debugIndexToUid =
                new Dictionary<Runtime.DebugIndex, Restricted.NativeTarget.Uid>();
            IntPtr inPointers = new IntPtr();
            int size = 0;
            if (ExtractDebugInfoFromCompiledVI(flattenedVI, _getNodeAfterDebugIndexToNodeUid, ref inPointers, ref size) == MgErr.NoError && size > 0)
            {
                DeserializeDebugInfo(inPointers, size, (outPointers, l) =>
                {
                    for (int index = 0; index < l; index++)
                    {
                        debugIndexToUid[new Runtime.DebugIndex(index)] = new Restricted.NativeTarget.Uid(outPointers[index]);
                    }
                });
            }
            return debugIndexToUid;
        }
        /// <summary>
        /// Reads (uid, before-debug index) pairs, two ints per entry, so the count is expected to
        /// be even. For example, [42, 0, 17, 3] gives Uid(42)→DebugIndex(0) and
        /// Uid(17)→DebugIndex(3). A uid that appears again later overwrites its earlier index.
        /// </summary>
        internal IDictionary<Restricted.NativeTarget.Uid, Runtime.DebugIndex> GetNodeUidToBeforeDebugIndex(
            Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI)
        {
            IDictionary<Restricted.NativeTarget.Uid, Runtime.DebugIndex> uidToDebugIndex =
                new Dictionary<Restricted.NativeTarget.Uid, Runtime.DebugIndex>();
            IntPtr inPointers = new IntPtr();
            int size = 0;
            if (ExtractDebugInfoFromCompiledVI(flattenedVI, _getUidToBeforeDebugIndex, ref inPointers, ref size) == MgErr.NoError && size > 0)
            {
                DeserializeDebugInfo(inPointers, size, (outPointers, l) =>
                {
                    for (int index = 0; index < l; index += 2)
                    {
                        uidToDebugIndex[new Restricted.NativeTarget.Uid(outPointers[index])] = new Runtime.DebugIndex(outPointers[index + 1]);
                    }
                });
            }
            return uidToDebugIndex;
        }

        /// <summary>
        /// Reads (uid, debug index) pairs, and each signal index is the pair's position. For
        /// example, [42, 5, 17, 8] gives SignalIndex(0)→(Uid 42, DebugIndex 5) and
        /// SignalIndex(1)→(Uid 17, DebugIndex 8).
        /// </summary>
        internal IDictionary<Runtime.SignalIndex, SignalInfo> GetSignalIndexToSignalInfo(
            Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI)
        {
            IDictionary<Runtime.SignalIndex, SignalInfo> signalDebugIndexToSignalInfo =
                new Dictionary<SignalIndex, SignalInfo>();
            IntPtr inPointers = new IntPtr();
            int size = 0;
            if (ExtractDebugInfoFromCompiledVI(flattenedVI, _getSignalDebugIndexToSignalInfo, ref inPointers, ref size) == MgErr.NoError && size > 0)
            {
                DeserializeDebugInfo(inPointers, size, (outPointers, l) =>
                {
                    for (int index = 0; index < l; index += 2)
                    {
                        SignalInfo signalInfo =
                            new SignalInfo(new Restricted.NativeTarget.Uid(outPointers[index]), new Runtime.DebugIndex(outPointers[index + 1]));
                        // index only takes even values 0, 2, 4 and so on, so index / 2 numbers the
                        // pairs 0, 1, 2 without gaps.
                        signalDebugIndexToSignalInfo[new Runtime.SignalIndex(index / 2)] = signalInfo;
                    }
                });
            }
            return signalDebugIndexToSignalInfo;
        }

        /// <summary>
        /// The debug maps of a compiled VI, from the engine's five debug-map readers.
        /// </summary>
        internal NativeDebugMaps GetDebugMaps(Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI)
        {
            // Each reader makes its own native call on the caller's thread against the same
            // buffer, so the five maps are read one after another in argument order. That order
            // must line up with the NativeDebugMaps constructor's parameters.
            return new NativeDebugMaps(GetNodeAfterDebugIndexToNodeUid(flattenedVI), GetSignalIndexToSignalInfo(flattenedVI),
                GetNodeUidToBeforeDebugIndex(flattenedVI), GetSourceUidToStringIdentifier(flattenedVI), GetSignalUidToWireInfo(flattenedVI));
        }

        public string GetPendingNode(VIReference viReference)
        {
            // The node identifier comes back as a native UTF-8 string pointer, fetched through
            // InvokeIfNecessary and converted by Utf8Marshaler.
            NativeHandle result = (NativeHandle)MainNativeThreadDispatcher.InvokeIfNecessary(
                PlatformDispatcher.AsyncOperationAlwaysValid, _getPendingNode, viReference);
            return Utf8Marshaler.NativeToString(result);
        }

        internal Restricted.NativeTarget.Runtime.NativeExecutableId GetThreadCallerVIReference(QualifiedName targetName)
        {
            // The three outs describe the VI running on the current thread: a runtime qualified
            // name pointer, a clone number and a raw context handle. The MgErr is checked before
            // any of them is used, so a failure throws without building an id from unset values.
            NativeHandle nativeQualifiedName;
            int cloneNumber;
            NativeHandle context;
            MgErr result;
            try
            {
                result = _getThreadCallerVIReference(out nativeQualifiedName, out cloneNumber, out context);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    3333024793u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            result.ThrowIfError("NCGGetThreadCallerVIReference");
            var nativeLVContext = new NativeLVContext(context);
            var runtimeName = Utf8Marshaler.NativeToString(nativeQualifiedName);
            // The component name is parsed from the runtime string before that string is turned
            // into an editor name for targetName, so both come from the same native value.
            var componentName = ExecutionFramework.RuntimeNameHelper.GetComponentNameFromRuntimeString(runtimeName);
            return new Restricted.NativeTarget.Runtime.NativeExecutableId(ExtendedQualifiedNameHelper.RuntimeNameToEditorName(runtimeName, targetName), cloneNumber, nativeLVContext, componentName);
        }
        public void ToggleHighlighting(VIReference viReference, bool set)
        {
            // The native toggle returns nothing, so the call is only queued and this method
            // returns before highlighting changes.
            MainNativeThreadDispatcher.BeginInvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, () =>
            {
                _toggleHilite(viReference, set);
            }, "ToggleHighlighting");
        }

        internal string GetErrorMessage(VIReference viReference)
        {
            // The native result is a handle, a pointer to a pointer. The inner pointer leads to a
            // block that starts with an int32 length followed by the text, so the string is read
            // from handle + 4 for that length. For example, a block holding 5 and then "Error"
            // yields "Error". The handle is then released with DSDisposeHandle.
            NativeHandle errorMessageHandle = (NativeHandle)MainNativeThreadDispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, _getErrorMessage, viReference);
            NativeHandle handle = Marshal.ReadIntPtr(errorMessageHandle);
            string errorMessage = Utf8Marshaler.NativeToString(handle + 4, Marshal.ReadInt32(handle));
            DSDisposeHandle(errorMessageHandle);
            return errorMessage;
        }

        internal void RegisterShowNodeCallback(NativeLVContext context, ShowNodeCallback callback)
        {
            // A delegate marshaled to native code becomes a function pointer that does not keep
            // the delegate alive. The caller must therefore hold a reference to callback for as
            // long as the context may call it. Registration is a direct call, and a managed
            // exception is reported and rethrown.
            try
            {
                _registerShowNodeCallback(context, callback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    76104228u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal void RegisterLogOutputMessageCallback(NativeLVContext context, LogOutputMessageCallback callback)
        {
            // Registered the same way as the show-node callback: a direct call, with the callback
            // kept referenced by the caller for the context's lifetime.
            try
            {
                _registerLogOutputMessageCallback(context, callback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    3474167052u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal void RegisterStartHighlightingCallback(NativeLVContext context, StartHighlightingCallback callback)
        {
            // Same pattern: the delegate is handed to native code directly, and its managed owner
            // must keep it reachable while highlighting can start.
            try
            {
                _registerStartHilitingCallback(context, callback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    177469777u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal async Task<bool> SetBreakpointAsync(VIReference viReference, string locationIdentifier)
        {
            // Runs the native set on the dispatcher at Normal priority without cancellation and
            // reduces the MgErr to a bool. Any error code therefore comes back as false rather
            // than as an exception. The description string names the location for the dispatcher's
            // own diagnostics.
            MgErr result = await MainNativeThreadDispatcher.InvokeAsync(PlatformDispatcherPriority.Normal,
                PlatformDispatcher.AsyncOperationAlwaysValid, () => _setBreakpoint(viReference, locationIdentifier),
                CancellationToken.None, string.Format("trying to set breakpoint on {0}", locationIdentifier));
            return result == MgErr.NoError;
        }

        internal async Task<bool> ClearBreakpointAsync(VIReference viReference, string locationIdentifier)
        {
            // Mirrors SetBreakpointAsync: the same dispatch, with any non-NoError result turned
            // into false.
            MgErr result = await MainNativeThreadDispatcher.InvokeAsync(PlatformDispatcherPriority.Normal,
                PlatformDispatcher.AsyncOperationAlwaysValid, () => _clearBreakpoint(viReference, locationIdentifier),
                CancellationToken.None, string.Format("trying to clear breakpoint on {0}", locationIdentifier));
            return result == MgErr.NoError;
        }

        internal void RegisterVIServerCallbacks(NativeLVContext context, DeployFromSourceForOpenVIReferenceCallback callback)
        {
            // The VI-server callback follows the same keep-alive rule as the other registrations;
            // it is internal so managed code can supply an implementation of it.
            try
            {
                _registerVIServerCallbacks(context, callback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    464144456u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal void RegisterProbeDataAvailableCallback(NativeLVContext context, NotifyProbeDataAvailableCallback callback)
        {
            // The NotifierReference returned by the native registration is not used, so the caller
            // cannot get it through this wrapper.
            try
            {
                _registerProbeDataAvailableCallback(context, callback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    1354877520u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal void RegisterContextLogEntryCallback(NativeLVContext context, DebugOutputLevel minimumLevel, LogEntryCallback callback)
        {
            try
            {
                // minimumLevel is passed through unchanged alongside the callback; the callback
                // must stay referenced by the caller.
                _registerContextLogEntryCallback(context, minimumLevel, callback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    13251512u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal void RegisterIsInByReferenceComponentCallback(NativeLVContext context, IsInByReferenceComponentCallback isInByReferenceComponentCallback)
        {
            // Unlike the other registrations, this one checks the callback for null first, so a
            // null argument fails in managed code before any native call is made.
            Verifier.VerifyArgumentIsNotNull(isInByReferenceComponentCallback, "isInByReferenceComponentCallback");
            try
            {
                _registerIsInByReferenceComponentCallback(context, isInByReferenceComponentCallback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                   4151709404u, e,
                   NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal bool AddProbe(VIReference viReference, string signalIdentifier)
        {
            MgErr result;
            try
            {
                // Runs directly on the caller's thread, not through the dispatcher; the MgErr is
                // reduced to true for NoError and false for any other code.
                result = _addProbe(viReference, signalIdentifier);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    908848724u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }

            return result == MgErr.NoError;
        }

        internal bool RemoveProbe(VIReference viReference, string signalIdentifier)
        {
            MgErr result;
            try
            {
                // Same as AddProbe: a direct call whose MgErr becomes a bool, with no exception
                // for a native failure.
                result = _removeProbe(viReference, signalIdentifier);
            }
            catch (Exception e)
            {
                Log.ReportError(
                   4228147729u, e,
                   NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }

            return result == MgErr.NoError;
        }

        public void EnableRetainWireValues(VIReference viReference)
        {
            // Enable and Disable share one export and differ only in the bool, which is marshaled
            // as a single byte. The MgErr is handed to the dispatcher helper with the export name
            // rather than returned.
            MainNativeThreadDispatcher.BeginInvokeIfNecessaryLogMgErr("NCGSetRetainWireValues", PlatformDispatcher.AsyncOperationAlwaysValid, () => _setRetainWireValues(viReference, true));
        }

        public void DisableRetainWireValues(VIReference viReference)
        {
            MainNativeThreadDispatcher.BeginInvokeIfNecessaryLogMgErr("NCGSetRetainWireValues", PlatformDispatcher.AsyncOperationAlwaysValid, () => _setRetainWireValues(viReference, false));
        }

        internal void ClearSingleStepDebugFlag(VIReference viReference, string nodeIdentifier)
        {
            // Queued on the dispatcher like the stepping calls, so the caller gets no result and
            // cannot tell when the flag is cleared.
            MainNativeThreadDispatcher.BeginInvokeIfNecessaryLogMgErr("NCGClearSingleStepDebugFlag", PlatformDispatcher.AsyncOperationAlwaysValid, () => _clearSingleStepDebugFlag(viReference, nodeIdentifier));
        }

        internal void SetCallerTempBreakpoint(VIReference viReference)
        {
            // Also queued; the MgErr goes to the logging helper under the export name.
            MainNativeThreadDispatcher.BeginInvokeIfNecessaryLogMgErr("NCGSetCallerTempBreakpoint", PlatformDispatcher.AsyncOperationAlwaysValid, () => _setCallerTempBreakpoint(viReference));
        }

        internal string PrecedentNode(VIReference viReference, string nodeIdentifier)
        {
            // Synchronous, unlike the stepping calls around it, because the caller needs the
            // returned node identifier.
            NativeHandle result = (NativeHandle)MainNativeThreadDispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, _precedentNode, viReference, nodeIdentifier);
            return Utf8Marshaler.NativeToString(result);
        }

        internal void SetPaused(VIReference viReference)
        {
            // The lambda has a statement body, so the MgErr returned by _setPaused is dropped
            // here. RunAndPause, by contrast, hands its error to BeginInvokeLogMgErr.
            MainNativeThreadDispatcher.BeginInvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, () =>
            {
                _setPaused(viReference);
            }, "SetPaused");
        }

        internal void RunAndPause(VIReference viReference, string nodeIdentifier)
        {
            // Logged under the label RunAndPause rather than an export name; the method returns
            // before the VI runs.
            MainNativeThreadDispatcher.BeginInvokeLogMgErr("RunAndPause", PlatformDispatcher.AsyncOperationAlwaysValid, () => _runAndPause(viReference, nodeIdentifier));
        }

        internal void FinishedHighlighting(VIReference viReference, uint opaqueCookieArg)
        {
            // opaqueCookieArg is passed back to native code unchanged; this wrapper neither reads
            // nor alters it.
            MainNativeThreadDispatcher.BeginInvokeIfNecessaryLogMgErr("NCGFinishedHilighting", PlatformDispatcher.AsyncOperationAlwaysValid, () =>
            {
                return _finishedHiliting(viReference, opaqueCookieArg);
            });
        }

        internal void StepIn(VIReference viRef)
        {
            // Queued with BeginInvokeLogMgErr, so StepIn and StepOver return before the step
            // happens and report no result to the caller.
            MainNativeThreadDispatcher.BeginInvokeLogMgErr("NCGStepIn", PlatformDispatcher.AsyncOperationAlwaysValid, () => _stepIn(viRef));
        }

        internal void StepOver(VIReference viRef)
        {
            MainNativeThreadDispatcher.BeginInvokeLogMgErr("NCGStepOver", PlatformDispatcher.AsyncOperationAlwaysValid, () => _stepOver(viRef));
        }

        public bool FpgaGetActiveSimulationId(out int simulationId)
        {
            bool bSuccess = false;

            try
            {
                // simulationId is set to -1 before the native call, which receives it by ref, so
                // if the call never writes it the caller sees -1. Only NoError makes the result
                // true. Any other code returns false and leaves whatever value the native side
                // wrote.
                simulationId = -1;
                if (MgErr.NoError == _FpgaGetActiveSimIDDelegate(ref simulationId))
                {
                    bSuccess = true;
                }
            }
            catch (Exception e)
            {
                Log.ReportError(
                    1215545393u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }

            return bSuccess;

        }

        public int AddSimulation()
        {
            try
            {
                // The native int is returned as is; none of the simulation wrappers treat their
                // results as MgErr.
                return _addSimulation();
            }
            catch (Exception e)
            {
                Log.ReportError(
                    2676572330u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        public int SetSimulationIdForVI(ref VIReference viReference, int simulationId)
        {
            try
            {
                // viReference is passed by ref, so native code can change the caller's reference;
                // the int result is returned unchanged.
                return _setSimulationIdForVI(ref viReference, simulationId);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    3037230138u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        public int CheckHostAndCleanupSharedResources(NativeLVContext targetContext)
        {
            try
            {
                // A direct call on the caller's thread whose int status is returned without
                // interpretation.
                return _checkHostAndCleanupSharedResourcesDelegate(targetContext);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    486552917u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        public int GetSimulationIdForVI(ref VIReference viReference)
        {
            try
            {
                return _getSimulationIdForVI(ref viReference);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    1225597202u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal int GetCloneNumberForReferencedVIOrClone(VIReference callerVIRef, VIReference calleeVIRef, string nodeIdentifier)
        {
            try
            {
                // A direct call on the caller's thread; the native int is returned without checks.
                return _getCloneNumberForReferencedVIOrClone(callerVIRef, calleeVIRef, nodeIdentifier);
            }
            catch (Exception e)
            {
                Log.ReportError(
                   3271806359u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }
        internal void ForceStepOutDebugging(VIReference viRef)
        {
            // Queued like StepIn, with the MgErr logged under the export name.
            MainNativeThreadDispatcher.BeginInvokeLogMgErr("NCGForceStepOutDebugging", PlatformDispatcher.AsyncOperationAlwaysValid, () => _forceStepOutDebugging(viRef));
        }

        internal byte[] FlattenTdrData(NativeDataType nativeType, IntPtr sourceTdrDataPointer)
        {
            // The buffer pointer starts at Zero so the outer finally can release it whether the
            // native call succeeded, returned an error, or threw.
            IntPtr flattenedTdrDataBufferPointer = IntPtr.Zero;
            try
            {
                uint size;
                MgErr err;
                try
                {
                    // Native code reports the flattened byte count in size and returns a handle.
                    // The handle points to the pointer of the bytes, so it is dereferenced once
                    // before copying.
                    err = _flattenTdrData(nativeType.TdrPointer, sourceTdrDataPointer, out size, out flattenedTdrDataBufferPointer);
                }
                catch (Exception e)
                {
                    Log.ReportError(
                        1778023215u, e,
                        NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                    throw;
                }
                err.ThrowIfError("NCGFlattenTdrData");
                // For example, a size of 12 yields a 12-byte array copied from the dereferenced
                // pointer. The copy completes before the finally releases the handle.
                var result = new byte[size];
                Marshal.Copy(Marshal.ReadIntPtr(flattenedTdrDataBufferPointer), result, 0, (int)size);
                return result;
            }
            finally
            {
                // If ThrowIfError throws after native code has already filled in a handle, that
                // handle is still disposed here.
                if (flattenedTdrDataBufferPointer != IntPtr.Zero)
                {
                    DSDisposeHandle(flattenedTdrDataBufferPointer);
                }
            }
        }

        internal void FreeTdrDataBuffer(NativeDataType nativeType, IntPtr tdrDataBuffer)
        {
            MgErr err;
            try
            {
                // Unlike FlattenTdrData, this call goes through the dispatcher with
                // InvokeIfNecessary. A native error is thrown through ThrowIfError only after the
                // dispatch has returned.
                err = (MgErr)MainNativeThreadDispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, _freeTdrDataBuffer, nativeType.TdrPointer, tdrDataBuffer);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    1603743626u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            err.ThrowIfError("NCGFreeTdrDataBuffer");
        }

        public MgErr UnloadSharedLibrary(string searchName, out NativeLVContext[] unloadedContextList)
        {
            try
            {
                MgErr nativeCallResult = MgErr.NoError;
                NativeLVContext[] unloadedContexts = null;
                // The native call runs in a closure on the dispatcher, so its MgErr and context
                // array are captured in locals. They are copied to the out parameter only after
                // Invoke returns. The count is not used here, because the marshaler already sizes
                // the returned array from it.
                MainNativeThreadDispatcher.Invoke(PlatformDispatcher.AsyncOperationAlwaysValid, (Action)(() =>
                {
                    int count;
                    nativeCallResult = _unloadSharedLibrary(searchName, out unloadedContexts, out count);
                }));
                unloadedContextList = unloadedContexts;
                return nativeCallResult;
            }
            catch (Exception e)
            {
                Log.ReportError(
                   380526695u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        public MgErr ReloadSharedLibrary(NativeLVContext context, string fullName)
        {
            try
            {
                // The MgErr is returned to the caller, not thrown; only managed exceptions are
                // reported.
                return (MgErr)MainNativeThreadDispatcher.Invoke(PlatformDispatcher.AsyncOperationAlwaysValid, _reloadSharedLibrary, context, fullName);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    1335118327u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        public MgErr SetExtFuncExceptionCatchingMode(int mode)
        {
            try
            {
                // mode is passed through unchanged; its meaning is defined by the native export.
                return (MgErr)MainNativeThreadDispatcher.Invoke(PlatformDispatcher.AsyncOperationAlwaysValid, _setExtFuncExceptionCatchingMode, mode);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    919724162u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        public object UnflattenLVXml(string flattenedXmlValue, NIType type, NativeMarshal marshaler)
        {
            var dataPointer = IntPtr.Zero;
            // The cleanup closure captures dataPointer as a variable. It frees whatever pointer
            // the native call stored through the out parameter, and does nothing if the call never
            // set it.
            DisposeAction allocatedDataCleanup = new DisposeAction(() =>
            {
                if (dataPointer != IntPtr.Zero)
                {
                    DSDisposePointer(dataPointer);
                }
            });
            try
            {
                // Nested usings dispose in reverse order. lvType goes first and the cleanup then
                // frees the unflattened data, both after marshaler.Read has produced the managed
                // value and before the catch runs.
                using (allocatedDataCleanup)
                using (var lvType = NativeDataType.FromNIType(type, JsonTypeSerialization.Default, this))
                {
                    // A native error throws before Read is reached, and if native code had already
                    // stored a pointer, the cleanup still frees it.
                    Runtime.MgErrExtensions.ThrowIfError(_unflattenLVXml(flattenedXmlValue, lvType.TdrPointer, out dataPointer), "NCGUnflattenLVXML");
                    return marshaler.Read(dataPointer, lvType);
                }
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                // Only exceptions that ShouldExceptionBeCaught accepts are reported here; the rest
                // bypass the filter and propagate without being logged.
                Log.ReportError(
                    3441104806u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal void RegisterGetProjectPathCallback(NativeLVContext context, GetProjectPathCallback callback)
        {
            try
            {
                // The project-path callback is handed to native code directly; the caller must
                // keep the delegate referenced while the context can call it.
                _setGetProjectPathCallback(context, callback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    771421363u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal void RegisterGetComponentPathCallback(NativeLVContext context, GetComponentPathCallback callback)
        {
            try
            {
                // Same as the project-path registration, for the component-path callback.
                _setGetComponentPathCallback(context, callback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    954795728u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        internal void RegisterGetQualifiedTargetNameCallback(NativeLVContext context, GetQualifiedTargetNameCallback callback)
        {
            try
            {
                // The target-name callback returns a string that is marshaled back to native code
                // with Utf8Marshaler. It follows the same keep-alive rule.
                _registerGetQualifiedTargetNameCallback(context, callback);
            }
            catch (Exception e)
            {
                Log.ReportError(
                    1108531496u, e,
                    NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }
        #endregion // Execution Function Implementations

        #region Native Entry Point Delegate Types

        /// <summary>
        /// Every entry point uses the Cdecl convention, which must match how the native exports are
        /// declared.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int AddSimulationDelegate();

        /// <summary>
        /// Single strings cross the boundary through Utf8Marshaler, so native code sees UTF-8. The
        /// context comes back by value as a NativeLVContext.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NativeLVContext AllocateLVContextDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string projectGuid);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int CheckHostAndCleanupSharedResourcesDelegate(NativeLVContext targetContext);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr ClearBreakpointDelegate(VIReference viReference,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string identifier);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr ClearSingleStepDebugFlagDelegate(VIReference viReference,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string identifier);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CloseVirtualInstrumentDelegate(VIReference viReference);

        /// <summary>
        /// Internal rather than private because managed code supplies implementations of it to
        /// RegisterVIServerCallbacks. With BestFitMapping off and ThrowOnUnmappableChar on, any
        /// ANSI conversion throws on characters it cannot map instead of substituting a lookalike.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal delegate MgErr DeployFromSourceForOpenVIReferenceCallback(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string viName,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string componentName,
            bool isComponentRefThisComponentRef, bool restrictToVISourceMoc, out VIReference viReference);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr DisposeLVContextDelegate(NativeLVContext contextToDispose);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr FinishedHilitingDelegate(VIReference viReference, uint opaqueCookieArg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr FpgaGetActiveSimIDDelegate(ref int simId);

        /// <summary>
        /// Both path callbacks receive an executable id and a raw string handle and return nothing,
        /// so any answer has to be written through that handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal delegate void GetComponentPathCallback(Restricted.NativeTarget.Runtime.MarshallableExecutableId executableId, IntPtr stringHandle);

        /// <summary>
        /// Shared by all five debug-map readers. size and array are passed by ref, so each carries
        /// a value in and a value out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr GetDebugMapsDelegate(Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array);

        /// <summary>
        /// Returns the handle that GetErrorMessage dereferences, reads and then disposes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr GetErrorMessageDelegate(VIReference viReference);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr GetPendingNodeDelegate(VIReference viReference);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal delegate void GetProjectPathCallback(Restricted.NativeTarget.Runtime.MarshallableExecutableId executableId, IntPtr stringHandle);

        /// <summary>
        /// The returned string is marshaled back to native code through Utf8Marshaler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
        internal delegate string GetQualifiedTargetNameCallback();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetSimulationIdForVIDelegate(ref VIReference viReference);

        /// <summary>
        /// All three results are raw outs; GetThreadCallerVIReference converts the name pointer and
        /// wraps the context handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr GetThreadCallerVIReferenceDelegate(out IntPtr qualifiedName, out int cloneNumber, out IntPtr context);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate TypeReference LoadClassDelegate(Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedClass,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string className,
            NativeLVContext containingContext);

        /// <summary>
        /// Each count precedes its array, matching how the wrappers pass Length before every array.
        /// The member name arrays use LPStr, the ANSI single-byte marshaling, unlike the single
        /// strings, which use Utf8Marshaler. The long result is what the wrappers cast to
        /// ExecutableComponentToken.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long LoadInteractiveComponentDelegate(NativeLVContext containingContext,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string componentName,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string componentPath,
            int allMembersCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] allMemberNames,
            int topLevelMembersCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] topLevelMemberNames,
            int exportedMembersCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] exportedMemberNames);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr LoadVirtualInstrumentDebugInfoDelegate(NativeLVContext context,
            Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 3)] out string[] resultBuffer,
            out int entryCount);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void MarkAllDcosToNeedUpdateDelegate(VIReference viRef);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr MarkSignalProbedDelegate(VIReference viReference,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string signalIdentifier);

        /// <summary>
        /// Both the byte count and the buffer handle are outs; FlattenTdrData copies the bytes and
        /// then disposes the handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr NCGFlattenTdrDataDelegate(TdrPointer tdr, IntPtr sourceTdrDataPointer, out uint flattenedTdrDataSize, out IntPtr flattenedTdrData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr NCGForceStepOutDebuggingDelegate(VIReference viRef);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr NCGFreeTdrDataBufferDelegate(TdrPointer tdr, IntPtr tdrDataBuffer);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int NCGGetCloneNumberForReferencedVIOrCloneDelegate(VIReference callerVIRef, VIReference calleeVIRef,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string identifier);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NCGRegisterContextLogEntryCallback(NativeLVContext owningContext, DebugOutputLevel minimumLevel, LogEntryCallback callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate VIReference OpenVirtualInstrumentDelegate(Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string viName,
            NativeLVContext containingContext);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr PrecedentNodeDelegate(VIReference viReference,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string identifier);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr QueryDebugStateDelegate(VIReference viReference, out int result);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RegisterGetQualifiedTargetNameCallbackDelegate(NativeLVContext owningContext, GetQualifiedTargetNameCallback callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RegisterIsInByreferenceComponentCallbackDelegate(NativeLVContext context, IsInByReferenceComponentCallback isInByReferenceComponentCallback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RegisterLogOutputMessageCallbackDelegate(NativeLVContext context, LogOutputMessageCallback callback);

        /// <summary>
        /// The NotifierReference result is returned by the native registration, but
        /// RegisterProbeDataAvailableCallback does not keep it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NotifierReference RegisterProbeDataAvailableCallbackDelegate(NativeLVContext context, NotifyProbeDataAvailableCallback callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RegisterShowNodeCallbackDelegate(NativeLVContext context, ShowNodeCallback callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RegisterStartHilitingCallbackDelegate(NativeLVContext context, StartHighlightingCallback callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RegisterVIServerCallbacksDelegate(NativeLVContext owningContext, DeployFromSourceForOpenVIReferenceCallback callback);

        /// <summary>
        /// Same layout as LoadInteractiveComponentDelegate, with the existing token inserted after
        /// the context.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long ReloadInteractiveComponentDelegate(NativeLVContext containingContext, long componentToken,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string componentName,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string componentPath,
            int allMembersCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] allMemberNames,
            int topLevelMembersCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] topLevelMemberNames,
            int exportedMembersCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] exportedMemberNames);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr ReloadSharedLibraryDelegate(NativeLVContext context,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string fullName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate VIReference ReloadVirtualInstrumentDelegate(VIReference viReference, Restricted.NativeTarget.Runtime.NativeFlattenedObjectBuffer flattenedVI);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr ResumeVirtualInstrumentDelegate(VIReference viReference);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr RunAndPauseDelegate(VIReference viReference,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string nodeIdentifier);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr SetBreakpointDelegate(VIReference viReference,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string identifier);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr SetCallerTempBreakpointDelegate(VIReference viReference);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr SetExtFuncExceptionCatchingModeDelegate(int mode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetGetComponentPathCallback(NativeLVContext owningContext, GetComponentPathCallback callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetGetProjectPathCallback(NativeLVContext owningContext, GetProjectPathCallback callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr SetPausedDelegate(VIReference viReference);

        /// <summary>
        /// U1 marshals the bool as one byte instead of the default four-byte Win32 BOOL, so the
        /// native parameter is expected to be a one-byte bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr SetRetainWireValuesDelegate(VIReference viReference, [MarshalAs(UnmanagedType.U1)] bool set);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SetSimulationIdForVIDelegate(ref VIReference viReference, int simId);

        /// <summary>
        /// The timestamp goes as a raw pointer to the block that StartPanelRecording fills;
        /// numControls carries compiledControlNames.Length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr StartPanelRecordingDelegate(VIReference viRef,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string logPath,
            IntPtr timeStamp,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 3)] string[] compiledControlNames,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 3)] string[] controlNames,
            int numControls, RecordCompleteCallback recordComplete);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr StepInDelegate(VIReference viReference);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr StepOverDelegate(VIReference viReference);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr StopPanelRecordingDelegate(VIReference viRef);

        /// <summary>
        /// Also a one-byte bool, matching SetRetainWireValuesDelegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ToggleHiliteDelegate(VIReference viReference, [MarshalAs(UnmanagedType.U1)] bool set);

        /// <summary>
        /// The unflattened data comes back through an out pointer that UnflattenLVXml releases with
        /// DSDisposePointer once it has been read.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr UnflattenLVXmlDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string flattenedXmlValue,
            TdrPointer tdrPtr, out IntPtr unflattenedData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr UnloadClassDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string className,
            NativeLVContext containingContext);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr UnloadInteractiveComponentDelegate(NativeLVContext containingContext, long componentToken);

        /// <summary>
        /// SizeParamIndex 2 names numUnloadedContexts, so the marshaler builds the managed array
        /// with that many elements.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr UnloadSharedLibraryDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string searchName,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.AsAny, SizeParamIndex = 2)] out NativeLVContext[] unloadedContextList,
            out int numUnloadedContexts);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr UnmarkSignalProbedDelegate(VIReference viReference,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string signalIdentifier);

        #endregion // Native Entry Point Delegate Types
    }
}
