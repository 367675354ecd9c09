/*
 * A debug target service for the in-process native desktop target. Once attached to an envoy, it
 * finds the local native execution target and registers three native callbacks: show node, start
 * highlighting and probe data available. Each callback maps the incoming id to a debug VI and
 * hands the event to it. Debug VIs live in a map keyed by executable id, which the debugger create
 * and remove overrides fill and empty. Removal also clears two caches, one from marshallable ids
 * to executable ids and one of signal-id strings per executable, each locked on itself. TargetName
 * is set on attach, follows envoy renames, and is used when ids are converted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.NativeTarget;
using NationalInstruments.Restricted.NativeTarget.Runtime;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Verification;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// NonShared creation gives each request its own instance, so each service has its own maps,
    /// caches and callback delegates.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [TargetModel("InProcessNativeDesktopTarget", typeof(NativeTargetCompilerServices), typeof(IDebugTarget))]
    public class LocalNativeDebugTargetService : NativeDebugTargetService, IModelObserver
    {
        /// <summary>
        /// Empty constructor needed for MEF creation.
        /// </summary>
        public LocalNativeDebugTargetService()
        {
            // The delegates are created once and kept in readonly fields, so the instances handed
            // to the native library stay referenced by this service for its whole lifetime.
            _showNodeCallback = OnShowNode;
            _startHighlightingCallback = OnStartHighlighting;
            _notifyProbeDataAvailableCallback = OnProbeDataAvailable;
        }

        /// <summary>
        /// Called internally in C# unit tests only after the service has been created by using MEF.
        /// </summary>
        internal void IntializeForTest(
             IExecutionTarget executionTarget,
             QualifiedName targetName,
             Envoy targetEnvoy,
             ICompositionHost host)
        {
            // The `as` cast yields null for any other execution target type, and
            // RegisterDebugCallbacks then fails its null verification.
            _nativeExecutionTarget = executionTarget as LocalNativeExecutionTarget;
            RegisterDebugCallbacks();

            // An already attached service derives the name from its envoy through the host
            // dispatcher; otherwise the name passed in is used.
            if (AssociatedEnvoy != null)
            {
                host.Dispatcher.Invoke(
                    PlatformDispatcher.AsyncOperationAlwaysValid,
                    () =>
                    {
                        TargetName = AssociatedEnvoy.MakeAbsoluteQualifiedName();
                    });
            }
            else
            {
                TargetName = targetName;
            }
        }

        /// <summary>
        /// Read by GetNativeExecutableId when converting marshallable ids, and updated by
        /// ModelPropertyChanged when the target envoy is renamed.
        /// </summary>
        private QualifiedName TargetName { get; set; }

        protected override void OnAttached(Envoy associatedEnvoy)
        {
            base.OnAttached(associatedEnvoy);
            // The name is set before the callbacks are registered, so any id converted in a
            // callback uses the current target name.
            TargetName = AssociatedEnvoy.MakeAbsoluteQualifiedName();

            // The execution target comes from the first inherited compiler service; a target that
            // is not a LocalNativeExecutionTarget becomes null here.
            _nativeExecutionTarget = AssociatedEnvoy.QueryInheritedService<ITargetCompilerServices>().FirstOrDefault().ExecutionTarget as LocalNativeExecutionTarget;
            RegisterDebugCallbacks();
            // Observing the envoy lets ModelPropertyChanged track renames; OnDetach removes the
            // observer again.
            AssociatedEnvoy.AddObserver(this);
        }

        private void RegisterDebugCallbacks()
        {
            Verifier.VerifyValueIsNotNull(_nativeExecutionTarget, nameof(_nativeExecutionTarget));
            // The target is initialized before LVContext is read, because every registration below
            // is made against that context.
            _nativeExecutionTarget.Initialize();
            NativeExecutionLibrary.Instance.RegisterShowNodeCallback(
                _nativeExecutionTarget.LVContext,
                _showNodeCallback);
            NativeExecutionLibrary.Instance.RegisterStartHighlightingCallback(
                _nativeExecutionTarget.LVContext,
                _startHighlightingCallback);
            NativeExecutionLibrary.Instance.RegisterProbeDataAvailableCallback(
              _nativeExecutionTarget.LVContext,
              _notifyProbeDataAvailableCallback);
        }

        /// <summary>
        /// Native callback for a breakpoint hit: resolves the debug VI, records the call stack,
        /// then raises a breakpoint event for the given source id.
        /// </summary>
        private void OnShowNode(MarshallableExecutableId marshallableExecutableId, string sourceId, bool isNode)
        {
            try
            {
                CoreEventSource.Log.CustomTraceEvent(
                    "CAR_659959",
                    $"The breakpoint in {marshallableExecutableId.Name} is hit.");
                var debugVI = GetDebugVI(marshallableExecutableId) as LocalNativeDebugVI;
                Verifier.VerifyValueIsNotNull(debugVI, "debugVI");

                //Store call stack for stepping.
                var executable = debugVI.Executable as LocalNativeExecutableFunction;
                executable.GetCallStack();
                // isNode true maps to BreakObjectType.Node and false to BreakObjectType.Wire; the
                // third argument is passed as null.
                var args = new BreakpointHitEventArgs(sourceId, isNode ? BreakObjectType.Node : BreakObjectType.Wire, null);
                debugVI.OnShowNode(args);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                // The error is reported instead of rethrown, so no exception leaves the callback.
                NativeExecutionLibrary.Instance.Log.ReportErrorInternal(4033298413, e);
            }
        }

        /// <summary>
        /// Wraps the native signal array with the target's marshaler and passes the
        /// finished-highlighting cookie to the debug VI unchanged.
        /// </summary>
        private void OnStartHighlighting(
             MarshallableExecutableId marshallableExecutableId,
             int signalDataInfoArraySize,
             SignalDataInfo[] signalDataInfoArray,
             uint finishedHighlightingOpaqueCookie)
        {
            try
            {
                var debugVI = GetDebugVI(marshallableExecutableId) as LocalNativeDebugVI;
                Verifier.VerifyValueIsNotNull(debugVI, "debugVI");
                LocalSignalsDataInfo signalDataInfoList = new LocalSignalsDataInfo(signalDataInfoArray, _nativeExecutionTarget.Marshaler);
                debugVI.OnStartHighlighting(signalDataInfoList, finishedHighlightingOpaqueCookie);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                NativeExecutionLibrary.Instance.Log.ReportErrorInternal(3404007189, e);
            }
        }

        /// <summary>
        /// Converts the id once and reuses it for the debugger lookup, the signal id and the clone
        /// number. The NativeDataType built from the signal's DataTdr is disposed when the using
        /// block ends, after the debug VI's handler returns.
        /// </summary>
        private void OnProbeDataAvailable(
            MarshallableExecutableId marshallableExecutableId,
            SignalDataInfo signalDataInfo)
        {
            try
            {
                CoreEventSource.Log.CustomTraceEvent(
                    "CAR_665737",
                    $"The probe \"{signalDataInfo.MarshalSignalId()}\" in \"{marshallableExecutableId.Name}\" is available.");
                var nativeExecutableId = GetNativeExecutableId(marshallableExecutableId);
                var debugVI = GetDebugVI(nativeExecutableId);
                Verifier.VerifyValueIsNotNull(debugVI, "debugVI");

                var signalId = GetSignalId(nativeExecutableId, signalDataInfo);
                var cloneNumber = nativeExecutableId.CloneNumber;
                using (NativeDataType dataType = new NativeDataType(signalDataInfo.DataTdr, NativeExecutionLibrary.Instance))
                {
                    var data = NativeDataBuffer.CreateNativeDataBuffer(_nativeExecutionTarget.Marshaler, signalDataInfo.DataPointer, dataType);
                    debugVI.OnProbeDataAvailable(signalId, cloneNumber, data, dataType);
                }
                CoreEventSource.Log.CustomTraceEvent("CAR_665737", "Probe data available event handled.");
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                NativeExecutionLibrary.Instance.Log.ReportError(3777304903, e);
            }
        }

        /// <summary>
        /// Looks up the debugger under the map lock. On a miss for a clone, it reports an internal
        /// error, creates the executable synchronously, and reads the map again. A miss for a
        /// non-clone returns null.
        /// </summary>
        private LocalNativeDebugVI GetDebugVI(NativeExecutableId id)
        {
            LocalNativeDebugVI debugVI;
            lock (_debugVIMap)
            {
                _debugVIMap.TryGetValue(id, out debugVI);
            }

            // Since this is a clone the IDE should have sent the request to create an executable that matches this clone, before it requested the debugger
            // We'll create an executable now if there isn't one already and then request the debugger again
            if (debugVI == null && id.IsClone)
            {
                Log.ReportErrorInternal(0, $"We should have called {nameof(IExecutionService)}.{nameof(IExecutionService.RegisterRequestForAllCloneExecutablesToBeCreated)}, why are we missing a debugger for {id.ToString()}?");
                // The map lock is not held while the executable is created; it is taken again only
                // for the second lookup.
                _nativeExecutionTarget.GetOrCreateNativeExecutableSynchronous(id);
                lock (_debugVIMap)
                {
                    _debugVIMap.TryGetValue(id, out debugVI);
                }
            }

            return debugVI;
        }

        private LocalNativeDebugVI GetDebugVI(MarshallableExecutableId id)
        {
            var executableId = GetNativeExecutableId(id);
            return GetDebugVI(executableId);
        }

        /// <summary>
        /// The lock on the outer cache covers both steps, because GetSignalCache and
        /// GetCachedSignalId change the outer and inner dictionaries without locking.
        /// </summary>
        private string GetSignalId(NativeExecutableId executableId, SignalDataInfo signalDataInfo)
        {
            lock (_signalIdCache)
            {
                var signalCache = GetSignalCache(executableId);
                return GetCachedSignalId(signalDataInfo, signalCache);
            }
        }

        /// <summary>
        /// Keyed by the native pointer of the signal id, so MarshalSignalId runs once per distinct
        /// pointer per executable, and later probes with the same pointer reuse the string.
        /// </summary>
        private static string GetCachedSignalId(
            SignalDataInfo signalDataInfo,
            Dictionary<IntPtr, string> signalCache)
        {
            string signalId;
            if (!signalCache.TryGetValue(signalDataInfo.SignalIdPointer, out signalId))
            {
                signalId = signalDataInfo.MarshalSignalId();
                signalCache[signalDataInfo.SignalIdPointer] = signalId;
            }

            return signalId;
        }

        /// <summary>
        /// Adds an empty inner dictionary the first time an executable is seen; the caller must
        /// hold the lock on _signalIdCache.
        /// </summary>
        private Dictionary<IntPtr, string> GetSignalCache(NativeExecutableId executableId)
        {
            Dictionary<IntPtr, string> signalCache;
            if (!_signalIdCache.TryGetValue(executableId, out signalCache))
            {
                signalCache = new Dictionary<IntPtr, string>();

                _signalIdCache[executableId] = signalCache;
            }

            return signalCache;
        }

        /// <summary>
        /// Memoizes ToManagedEditorId per marshallable id. A cached entry keeps the TargetName in
        /// effect when it was created until RemoveFromExecutableIdCache drops it.
        /// </summary>
        private NativeExecutableId GetNativeExecutableId(MarshallableExecutableId marshallableExecutableId)
        {
            NativeExecutableId nativeExecutableId;
            lock(_nativeExecutableIdCache)
            {
                if (!_nativeExecutableIdCache.TryGetValue(marshallableExecutableId, out nativeExecutableId))
                {
                    nativeExecutableId = marshallableExecutableId.ToManagedEditorId(TargetName);
                    _nativeExecutableIdCache[marshallableExecutableId] = nativeExecutableId;
                }
            }

            return nativeExecutableId;
        }

        /// <summary>
        /// Clears the executable from the debugger map, the id cache and the signal cache, each
        /// under its own lock, so the three removals are separate steps.
        /// </summary>
        protected override void RemoveDebuggerFromMap(IExecutable executable)
        {
            Verifier.VerifyArgumentIsOfType<LocalNativeExecutableFunction>(executable, nameof(executable));

            var vi = (LocalNativeExecutableFunction)executable;
            var executableId = vi.NativeExecutableId;
            lock (_debugVIMap)
            {
                _debugVIMap.Remove(executableId);
            }
            RemoveFromExecutableIdCache(executableId);
            lock(_signalIdCache)
            {
                _signalIdCache.Remove(executableId);
            }
        }

        /// <summary>
        /// A reverse lookup that scans every key whose value equals the executable id. For example,
        /// if two marshallable ids map to the same executable, an error with count 2 is logged and
        /// both entries are still removed.
        /// </summary>
        private void RemoveFromExecutableIdCache(NativeExecutableId executableId)
        {
            lock(_nativeExecutableIdCache){ 
                // The matching keys are copied into a list first, so removing them does not change
                // the dictionary while it is being enumerated.
                var cacheKeysWithTheExectuableIdValue = _nativeExecutableIdCache.Keys
                    .Where(key => (_nativeExecutableIdCache[key] == executableId))
                    .ToList();
                if (cacheKeysWithTheExectuableIdValue.HasMoreThan(1))
                {
                    Log.ReportErrorInternal(
                        213471630,
                        $"{nameof(_nativeExecutableIdCache)} should have at most one entry that matches value \"{executableId}\", but it has {cacheKeysWithTheExectuableIdValue.Count} entries.");
                }
                foreach (var cacheKey in cacheKeysWithTheExectuableIdValue)
                {
                    _nativeExecutableIdCache.Remove(cacheKey);
                }
            }
        }

        /// <summary>
        /// The new debug VI stays inside the holder while it is stored, and Release returns it to
        /// the caller. An existing entry for the same executable id is overwritten by the indexer.
        /// </summary>
        protected override IDebuggableFunction CreateDebuggerAndAddToMap(ITopLevelExecutable executable)
        {
            Verifier.VerifyArgumentIsOfType<LocalNativeExecutableFunction>(executable, nameof(executable));

            var nativeVI = (LocalNativeExecutableFunction)executable;
            using (var debugVIHolder = new DisposableHolder<LocalNativeDebugVI>(() => new LocalNativeDebugVI(nativeVI)))
            {
                lock (_debugVIMap)
                {
                    _debugVIMap[nativeVI.NativeExecutableId] = debugVIHolder.Value;
                }
                return debugVIHolder.Release();
            }
        }

        /// <summary>
        /// On a hit, returns true with the mapped debug VI; otherwise returns false with null.
        /// </summary>
        protected override bool TryGetDebugger(ITopLevelExecutable executable, out IDebuggableFunction existingDebugger)
        {
            Verifier.VerifyArgumentIsOfType<LocalNativeExecutableFunction>(executable, nameof(executable));

            var nativeVI = (LocalNativeExecutableFunction)executable;
            LocalNativeDebugVI debugVI;
            lock (_debugVIMap)
            {
                if (_debugVIMap.TryGetValue(nativeVI.NativeExecutableId, out debugVI))
                {
                    existingDebugger = debugVI;
                    return true;
                }
            }

            existingDebugger = null;
            return false;
        }

        protected override void OnDetach(Envoy associatedEnvoy)
        {
            // The observer is removed before the base detach, the reverse of OnAttached, which
            // adds it after the base attach.
            AssociatedEnvoy.RemoveObserver(this);
            base.OnDetach(associatedEnvoy);
        }

        public void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            // Only a Name change on a target-scoping envoy updates TargetName; all other
            // properties and elements are ignored.
            if (propertyName == nameof(Element.Name) && TargetScopeServiceHelpers.IsTargetScopingEnvoy(modelElement))
            {
                var te = (Envoy)modelElement;
                TargetName = te.MakeAbsoluteQualifiedName();
            }
        }
        /// <summary>
        /// Component additions and removals have no effect on this service.
        /// </summary>
        public void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        { }
        public void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        { }
        public bool ModelDetached(Element modelElement)
        { return true; }

        private readonly ShowNodeCallback _showNodeCallback;

        private readonly StartHighlightingCallback _startHighlightingCallback;

        private readonly NotifyProbeDataAvailableCallback _notifyProbeDataAvailableCallback;

        /// <summary>
        /// Maps each executable id to its debug VI. Every read and write locks on this dictionary.
        /// </summary>
        private readonly Dictionary<NativeExecutableId, LocalNativeDebugVI> _debugVIMap = new Dictionary<NativeExecutableId, LocalNativeDebugVI>();

        private LocalNativeExecutionTarget _nativeExecutionTarget;
        /// <summary>
        /// Maps marshallable ids to converted executable ids, always accessed under a lock on this
        /// dictionary.
        /// </summary>
        private IDictionary<MarshallableExecutableId, NativeExecutableId> _nativeExecutableIdCache = new Dictionary<MarshallableExecutableId, NativeExecutableId>();

        /// <summary>
        /// Holds, per executable, a map from signal-id pointer to marshaled string. Inner
        /// dictionaries are touched only under a lock on this outer dictionary.
        /// </summary>
        private IDictionary<NativeExecutableId, Dictionary<IntPtr, string>> _signalIdCache = new Dictionary<NativeExecutableId, Dictionary<IntPtr, string>>();
    }

    /// <summary>
    /// Bound to the same target keyword as the service. Each CreateService call asks the
    /// composition host for a new LocalNativeDebugTargetService.
    /// </summary>
    [Core.BindsToKeyword("InProcessNativeDesktopTarget")]
    [SourceModel.Envoys.ExportEnvoyServiceFactory(typeof(IDebugTarget))]
    public class LocalNativeDebugTargetServiceFactory : EnvoyServiceFactory
    {
        protected override SourceModel.Envoys.EnvoyService CreateService()
        { return Host.CreateInstance<LocalNativeDebugTargetService>(); }
    }
}
