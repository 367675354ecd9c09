using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Restricted.NativeTarget;
using NationalInstruments.Restricted.NativeTarget.EventTracing;
using NationalInstruments.NativeTarget.Runtime;
using System.Threading;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// This class encapsulates all interaction and knowledge about the LabVIEW runtime engine.  There is only one
    /// object of this type for each verified native call library (we require that all the DLL dependencies also
    /// match).
    /// </summary>
    public class LocalNativeExecutionTarget : NativeExecutionTarget
    {
        /// <summary>
        /// Sentinel returned by GetAlreadyLoadedComponent when an identity has no cached token;
        /// LoadInteractiveComponent compares against it to choose between a first load and a
        /// reload.
        /// </summary>
        private static readonly ExecutableComponentToken InvalidComponentToken = unchecked((ExecutableComponentToken)(-1L));

        private readonly string _projectGuid;
        private readonly LogOutputMessageCallback _logOutputMessageCallback;
        private readonly NativeExecutionLibrary.DeployFromSourceForOpenVIReferenceCallback _deployFromSourceForOpenVIReferenceCallback;
        private readonly LogEntryCallback _logEntryCallback;
        private readonly NativeExecutionLibrary.GetProjectPathCallback _getProjectPathCallback;
        private readonly NativeExecutionLibrary.GetComponentPathCallback _getComponentPathCallback;
        private readonly NativeExecutionLibrary.GetQualifiedTargetNameCallback _getQualifiedTargetNameCallback;
        private readonly IsInByReferenceComponentCallback _isInByReferenceComponentCallback;

        private DeployFromSourceForOpenVIReference _deployFromSourceForOpenVIReferenceDelegate;
        private IsInByReferenceComponent _isInByReferenceComponentDelegate;
        private Func<string> _getProjectPathDelegate;
        private GetComponentPath _getComponentPathDelegate;

        private bool _initialized;
        private bool _closing;

        /// <summary>A user data structure created with LVContext.CreateExecutable() is being disposed.</summary>
        public event EventHandler<ExecutableRemovedEventArgs> ExecutableRemoved;

        /// <summary>
        /// This dictionary contains the delegates for creating new natives with the respective NativeExecutableIds. 
        /// Then, when the native callbacks */ NativeInterface call OnAddedToTestSet after loading a .vi.bin/.rtl.bin,
        /// the delegate is invoked.
        /// </summary>
        private readonly Dictionary<string, Action<NativeExecutableId, VIReference>> _createNativeExecutable = new Dictionary<string, Action<NativeExecutableId, VIReference>>();
        private readonly object _loadVIBufferLock = new object();

        private readonly Dictionary<string, ExecutableComponentToken> _executionComponentMap = new Dictionary<string, ExecutableComponentToken>();
        private readonly Dictionary<string, LocalNativeExecutableType> _executionTypeMap = new Dictionary<string, LocalNativeExecutableType>();

        private readonly object _initializationLock = new object();
        private readonly object _closingLock = new object();

        /// <summary>
        /// Constructor of a LocalNativeExecutionTarget.
        /// </summary>
        public LocalNativeExecutionTarget(
            NationalInstruments.Core.QualifiedName targetName,
            NationalInstruments.Composition.ICompositionHost host,
            string projectGuid,
            DeployFromSourceForOpenVIReference deployFromSourceForOpenVIReferenceDelegate,
            IJsonTypeSerialization serializer,
            Func<string> getProjectPathDelegate,
            GetComponentPath getComponentPathDelegate,
            Func<bool> getAutomaticErrorHandlingUserSetting,
            IsInByReferenceComponent isInByReferenceComponentDelegate) :
            base(targetName, new LocalNativeRuntimeExecutionTarget(host, serializer, getAutomaticErrorHandlingUserSetting))
        {
            _projectGuid = projectGuid;

            //https://msdn.microsoft.com/en-us/library/system.runtime.interopservices.unmanagedfunctionpointerattribute.aspx : 
            //    "The managed signature can differ from the unmanaged signature only as follows: reference types 
            //    (such as Object, String, StringBuilder, ArrayWithOffset, and all arrays) are different but compatible 
            //    if they have the same conversion in the customized marshaling scenario."
            // So, one of the few legal and useful ways that the native signatures can differ is wrt. 'ref' vs 'value' 
            // vs out parameters of arrays of the same type.  So, we'll centralize (and hopefully minimize) that hack 
            // here, by holding on to the various callback delegates that we marshal with pinned references to those
            // GC handles.
            _logOutputMessageCallback = OnLogOutputMessage;
            // Each native callback is stored in a readonly field so the delegate object stays
            // reachable for the lifetime of this target; a delegate that only exists as a
            // temporary could be collected while native code still holds its function pointer.
            _deployFromSourceForOpenVIReferenceCallback = OnOpenVIReference;
            _logEntryCallback = HandleLogEntry;
            _getProjectPathCallback = GetProjectPath;
            _getComponentPathCallback = GetComponentPath;
            _getQualifiedTargetNameCallback = GetQualifiedTargetName;
            _isInByReferenceComponentCallback = IsInByReferenceComponent;

            // The editor-side delegates are kept separately from the native callbacks because
            // Uninitialize nulls them out, while the callback fields above must stay valid for any
            // late native calls.
            _deployFromSourceForOpenVIReferenceDelegate = deployFromSourceForOpenVIReferenceDelegate;
            _getProjectPathDelegate = getProjectPathDelegate;
            _getComponentPathDelegate = getComponentPathDelegate;
            _isInByReferenceComponentDelegate = isInByReferenceComponentDelegate;
        }

        private void HandleLogEntry(string file, int line, string rcsid, DebugOutputLevel level, int uid, string message)
        {
            LoggingSupport.HandleLogEntry(NativeExecutionLibrary.Instance.Log, file, line, rcsid, level, uid, message);
        }

        /// <summary>
        /// Called from native code with a native string handle, which MarshalStringToNative resizes
        /// and fills with the UTF-8 project path.
        /// </summary>
        private void GetProjectPath(MarshallableExecutableId executableId, IntPtr stringHandle)
        {
            string projectPath = _getProjectPathDelegate();
            MarshalStringToNative(stringHandle, projectPath);
        }

        /// <summary>
        /// Exceptions are logged and turned into a null path rather than thrown back into native
        /// code; a null path leaves the native buffer untouched.
        /// </summary>
        private void GetComponentPath(MarshallableExecutableId executableId, IntPtr stringHandle)
        {
            string componentPath;

            try
            {
                var nativeExecutableId = executableId.ToManagedEditorId(TargetName);
                var extendedName = ExtendedQualifiedNameHelper.ParseDfirRootNameFromRuntimeString(nativeExecutableId.Name);

                componentPath = _getComponentPathDelegate(extendedName);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                componentPath = null;
                Log.ReportErrorInternal(2284204251u, e, "Caught exception trying to get the component path");
            }
            
            MarshalStringToNative(stringHandle, componentPath);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptions", Justification = "This is called from native code.")]
        private static void MarshalStringToNative(IntPtr bufferHandle, string value)
        {
            // If value is null, then we just leave the string buffer empty.
            if (value != null)
            {
                // Ensure that the string is encoded as UTF-8 on the native side.
                byte[] encodedValue = Encoding.UTF8.GetBytes(value);

                // All this pointer magic is just to allocate a handle in native code.
                NativeExecutionLibrary.Instance.DSSetHandleSize(bufferHandle, (UIntPtr)encodedValue.Length);
                // The handle points to a pointer to the data block, so it is dereferenced after
                // resizing to reach the memory that was actually allocated. Reading it before
                // DSSetHandleSize could give a stale block.
                IntPtr arrayPtr = Marshal.ReadIntPtr(bufferHandle);
                // Only the encoded bytes are copied and no terminator is written, so the native
                // side relies on the handle size for the length; for example "Ab" gives a 2-byte
                // handle.
                Marshal.Copy(encodedValue, 0, arrayPtr, encodedValue.Length);
            }
        }

        private string GetQualifiedTargetName()
        {
            return TargetName.ToEncodedString();
        }

        private void AddToTargetContextMap(NativeLVContext context, INativeRuntimeExecutionTarget target)
        {
            NativeRuntimeExecutionTarget.AddToTargetContextMap(context.Value, target);
        }

        private void RemoveFromTargetContextMap(NativeLVContext context)
        {
            NativeRuntimeExecutionTarget.RemoveFromTargetContextMap(context.Value);
        }

        /// <summary>
        /// This property allows access to the NativeLVContext that is created in the Initialize method.
        /// </summary>
        public override NativeLVContext LVContext
        {
            get
            {
                return NativeRuntimeExecutionTarget.LVContext;
            }
            // The context-to-target map must never keep an entry for an old context, so the
            // current context is unregistered before the new value is stored and the new one is
            // registered only when it is not null.
            protected set
            {
                // Remove the target from the map if appropriate
                NativeLVContext currentContext = NativeRuntimeExecutionTarget.LVContext;
                if (currentContext.IsNull() == false)
                {
                    RemoveFromTargetContextMap(currentContext);
                }

                // Set the value
                currentContext = value;
                NativeRuntimeExecutionTarget.LVContext = currentContext;

                // Add the target to the map if appropriate
                if (currentContext.IsNull() == false)
                {
                    AddToTargetContextMap(currentContext, this);
                }
            }
        }

        /// <summary>
        /// Performs initialization steps for the native execution target.
        /// </summary>
        public void Initialize()
        {
            // A disposed target only logs an error here and does not return, so initialization
            // still goes on after that report.
            if (!NativeExecutionTargetValid())
            {
                Log.ReportError(1971653994u, "LocalNativeExecutionTarget has been disposed, but we're calling Initialize() on it.".NotLocalized());
            }

            // The following two blocks of locks are problematic, but something we're just going to have to live
            // with.
            // If we lock both "_initializationLock" and "_closingLock" on the same thread at the same time,
            // we are likely to invert the locks at some point, and deadlock.
            // We need to end up locking _closingLock, because that resets the LVContext to null, preventing
            // us initializing.
            // Taking a lock on _initializationLock, unless it's within the same thread as _initializationLock, is not
            // an option, because PurgeVITargets can take a lock on the same context, call DisposeInitializedVIs, which
            // needs to take a lock on _initializationLock. This then deadlocks.
            // So the only option is either always lock _initializationLock then _closingLock on the same thread, or
            // vice-versa. There's not much opportunity to lock _closingLock first, as it's typically nested within
            // other class state. So the best we can up with is to make it less obvious when our object transitions
            // between reusability. Put this locking behaviour all in Initialize and Uninitialize. This turns out
            // okay, because we're changing this class to be immutable anyway.
            lock (_initializationLock)
            {
                // Initialize is idempotent: the flag is set under the lock before any native
                // allocation, so a second call, or a call racing with the first, never allocates a
                // second context.
                if (_initialized)
                {
                    return;
                }

                _initialized = true;

                // The context has to exist before the runtime target is initialized and before any
                // callback is registered, because every registration below is keyed on it.
                LVContext = NativeExecutionLibrary.Instance.AllocateLVContext(_projectGuid);

                ((LocalNativeRuntimeExecutionTarget)RuntimeExecutionTarget)
                    .Initialize(LVContext, GetExecutable, OnExecutionError, OnAddedToTestSet, OnRemovedFromTestSet, true);

                NativeExecutionLibrary.Instance.RegisterLogOutputMessageCallback(LVContext, _logOutputMessageCallback);
                NativeExecutionLibrary.Instance.RegisterVIServerCallbacks(LVContext, _deployFromSourceForOpenVIReferenceCallback);
                NativeExecutionLibrary.Instance.RegisterContextLogEntryCallback(LVContext, LoggingSupport.MinimumLoggingLevel, _logEntryCallback);
                NativeExecutionLibrary.Instance.RegisterGetProjectPathCallback(LVContext, _getProjectPathCallback);
                NativeExecutionLibrary.Instance.RegisterGetComponentPathCallback(LVContext, _getComponentPathCallback);
                NativeExecutionLibrary.Instance.RegisterGetQualifiedTargetNameCallback(LVContext, _getQualifiedTargetNameCallback);
                NativeExecutionLibrary.Instance.RegisterIsInByReferenceComponentCallback(LVContext, _isInByReferenceComponentCallback);
            }
        }

        /// <summary>
        /// Does the work of DisposeExecutable
        /// </summary>
        /// <param name="executableId">The NativeExecutableId of the NativeExecutable being disposed.</param>
        /// <param name="executableFunction">The NativeExecutable being disposed.</param>
        protected override void DoDisposeExecutable(NativeExecutableId executableId, NativeTopLevelPanelExecutable executableFunction)
        {
            if (executableFunction != null)
            {
                // Disposal is pushed to the thread pool so the caller does not block on it; the
                // executable's Dispose therefore runs on some other thread at a later time.
                ThreadPool.QueueUserWorkItem(unused => executableFunction.Dispose());
            }
        }

        /// <summary>
        /// Checks whether the NativeExecutionTarget is still usable, that is, it has not started closing.
        /// </summary>
        private bool NativeExecutionTargetValid()
        {
            // Read under _closingLock so it matches the write in Uninitialize; it also serves as
            // the validity check that stops dispatched UI work from running once closing has
            // started.
            lock (_closingLock)
            {
                return !_closing;
            }
        }

        internal LocalNativeExecutableFunction GetLocalNativeExecutableFunction(string executableName, string componentName, int cloneNum = 0)
        {
            var nativeExecutableId = GetNativeExecutableId(executableName, cloneNum, componentName);
            return GetLocalNativeExecutableFunction(nativeExecutableId);
        }

        /// <summary>
        /// This method provides a NativeExecutable corresponding to the nativeExecutableId. It returns null
        /// if the executable is not found or is not a LocalNativeExecutableFunction.
        /// </summary>
        public LocalNativeExecutableFunction GetLocalNativeExecutableFunction(NativeExecutableId nativeExecutableId)
        {
            return TryGetNativeExecutable(nativeExecutableId) as LocalNativeExecutableFunction;
        }

        protected override IExecutable TryGetExecutable(string executableName,
            string compiledComponentName,
            int cloneNumber)
        {
            var nativeExecutableId = GetNativeExecutableId(executableName, cloneNumber, compiledComponentName);
            return TryGetNativeExecutable(nativeExecutableId);
        }

        /// <summary>
        /// This method is the main entry point for all requests for VIs with execution
        /// systems and data. It is passed to the native methods at initialization and 
        /// native callbacks will occur during this GetVI when it is found, thus deploying 
        /// the VI.
        /// </summary>
        /// <param name="marshallableExecutableId">Identifier for the VI.</param>
        private NativeExecutable GetExecutable(MarshallableExecutableId marshallableExecutableId)
        {
            // Native lookups that arrive after closing has begun get null instead of an executable
            // from a target that is being torn down.
            if (!NativeExecutionTargetValid())
            {
                return null;
            }

            var nativeExecutableId = marshallableExecutableId.ToManagedEditorId(TargetName);
            return GetExecutable(nativeExecutableId);
        }

        private NativeExecutable GetExecutable(NativeExecutableId nativeExecutableId)
        {
            // Functions are looked up first; if none matches, the name is tried as a loaded class
            // in the type map, so one callback can return either kind.
            NativeExecutable result = TryGetNativeExecutable(nativeExecutableId);
            if (result == null)
            {
                result = GetAlreadyLoadedTypeByEditorName(nativeExecutableId.Name);
            }

            return result;
        }

        private LocalNativeExecutableType GetLocalType(NativeExecutableId id)
        {
            return GetAlreadyLoadedTypeByEditorName(id.Name);
        }

        /// <summary>
        /// Remove an entry from the list of user data structure classes.
        /// </summary>
        /// <param name="id">Id of the LocalNativeExecutableType.</param>
        private void RemoveLocalType(NativeExecutableId id)
        {
            // Every access to _executionTypeMap locks on the map itself, because native callbacks,
            // loads and teardown can touch it from different threads.
            lock (_executionTypeMap)
            {
                if (_executionTypeMap.ContainsKey(id.Name))
                {
                    _executionTypeMap.Remove(id.Name);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptions", Justification = "This is called from native code.")]
        private void OnExecutionError(MarshallableExecutableId topLevelMarshallableExecutableId,
            MarshallableExecutableId sourceMarshallableExecutableId,
            string sourceId,
            MgErr errorCode,
            string message)
        {
            // The lookup or creation of the source executable starts here on the native thread,
            // and its task is only awaited inside the UI-thread work below.
            var sourceExecutableId = sourceMarshallableExecutableId.ToManagedEditorId(TargetName);
            var nativeExecutableTask = GetOrCreateNativeExecutableAsync(sourceExecutableId);

            UIDispatcher.BeginInvoke(NativeExecutionTargetValid, async () =>
            {
                try
                {
                    LocalNativeExecutableFunction topLevelExecutableFunction = GetLocalNativeExecutableFunction(topLevelMarshallableExecutableId.ToManagedEditorId(TargetName));
                    // The cast throws if the source resolved to something that is not a
                    // LocalNativeExecutableFunction, for example a type; that is caught, logged
                    // and rethrown below.
                    var sourceExecutableFunction = (LocalNativeExecutableFunction)await nativeExecutableTask;
                    if (sourceExecutableFunction == null)
                    {
                        // When no source executable is found, the native error code and message
                        // are still logged so that the failure is not lost.
                        Log.ReportError(935898246u,
#pragma warning disable EPS06 // False positive, ErrorTag not able to figure this string is coming from InterpolatedStringHandlerArgumentAttribute
                            $"There was an error during execution of user's G-code, but failed to find the source executable for reporting the error.{Environment.NewLine}Execution error code: {(int)errorCode}{Environment.NewLine}Execution error message: {message}");
#pragma warning restore EPS06
                        return;
                    }

                    sourceExecutableFunction.OnExecutionError(new NativeErrorReportedEventArgs(
                        topLevelExecutableFunction,
                        sourceExecutableFunction,
                        sourceId,
                        errorCode,
                        message));
                }
                catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
                {
                    NativeExecutionLibrary.Instance.Log.ReportError(2425686690u, e);
                    throw;
                }
            }, "OnExecutionError");
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptions", Justification = "This is called from native code.")]
        private void OnShouldBePurgedWhenWindowClosed(MarshallableExecutableId marshallableExecutableId)
        {
            try
            {
                var executableFunction = GetLocalNativeExecutableFunction(marshallableExecutableId.ToManagedEditorId(TargetName));
                executableFunction?.SetShouldBePurgedWhenWindowClosed();
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                NativeExecutionLibrary.Instance.Log.ReportError(4127251078u, e);
                throw;
            }
        }

        /// <summary>
        /// This callback gets invoked by native code when a VI has been added to the test set. It creates the
        /// corresponding native executable (or clone) while holding the UI thread.
        /// </summary>
        /// <param name="viRef">Instance reference with which native code can call us back.</param>
        /// <param name="marshallableExecutableId">Identifier for the VI.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptions", Justification = "This is called from native code.")]
        private void OnAddedToTestSet(VIReference viRef, MarshallableExecutableId marshallableExecutableId)
        {
            // This blocks the native thread until the UI thread has run the work, so the
            // executable exists before native code continues; the work is skipped when the target
            // is no longer valid.
            CompileHelper.SynchronouslyHoldUiThreadCancelable(
                UIDispatcher,
                NativeExecutionTargetValid,
                canceled =>
            {
                if (canceled)
                {
                    return;
                }
                try
                {
                    var nativeExecutableId = marshallableExecutableId.ToManagedEditorId(TargetName);
                    NativeTargetEventSource.Log.OnAddedToTestSet(nativeExecutableId);
                    // A clone is built from the already existing non-clone executable with the
                    // same name and component, and only when clones of that document have been
                    // requested. Otherwise nothing is created.
                    if (nativeExecutableId.IsClone)
                    {
                        var editorNameId = nativeExecutableId.GetDocumentName();
                        if (HasRequestsForAllCloneExecutablesToBeCreated(editorNameId))
                        {
                            var originalNativeExecutableId = new NativeExecutableId(nativeExecutableId.Name,
                                LVContext, nativeExecutableId.CompiledComponentName);
                            var originalExecutable = GetLocalNativeExecutableFunction(originalNativeExecutableId);
                            if (originalExecutable != null)
                            {
                                var clone = originalExecutable.CloneNativeExecutable(nativeExecutableId, viRef);
                                AddExecutable(nativeExecutableId, clone);
                                OnExecutableCreated(nativeExecutableId, clone);
                            }
                        }
                    }
                    else if (CreateNativeExecutable(nativeExecutableId, viRef))
                    {
                        var executableFunction = GetLocalNativeExecutableFunction(nativeExecutableId);
                        OnExecutableCreated(nativeExecutableId, executableFunction);
                    }
                }
                catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
                {
                    NativeExecutionLibrary.Instance.Log.ReportError(4133523965u, e);
                    throw;
                }
            }, "OnAddedToTestSet");
        }

        /// <summary>
        /// Callback forwarded to native code to tell managed code to remove a VI.
        /// </summary>
        /// <param name="marshallableExecutableId">Identifier for the VI.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptions", Justification = "This is called from native code.")]
        private void OnRemovedFromTestSet(MarshallableExecutableId marshallableExecutableId)
        {
            // This callback gets invoked by native code on LVRTE threads when the native code is done with the Dataspace structures,
            // and they can be freed.  Note that this is *NOT* called when the VI has completed running and reset back for
            // a subsequent run.  All of the structures called are destroyed in the OnRemovedFromTestSet case.  This is all potentially
            // pretty opaque, but kind of just an outcome of all the existing C-code that keeps all of this collection logic around.
            // Feel free to make life easier for folks that may eventually come after us. :-)

            //it's important to note that this may not be called on the thread that was
            //passed in as the debug thread when setting the panel debug execution
            //state.  Therefore, it is not expected to locate the current thread and 
            //dispose of items associated with that thread as this will likely do nothing.

            CompileHelper.SynchronouslyDoOnUIThreadCancelable(
                UIDispatcher,
                NativeExecutionTargetValid,
                canceled =>
            {
                if (canceled)
                {
                    return;
                }

                try
                {
                    // Both ids are needed: the editor id finds the managed object, and the runtime
                    // id decides whether the ExecutableRemoved event is raised.
                    var editorId = marshallableExecutableId.ToManagedEditorId(TargetName);
                    var runtimeId = marshallableExecutableId.ToManagedRuntimeId();
                    var localNativeExecutableFunction = GetLocalNativeExecutableFunction(editorId);
                    NativeTargetEventSource.Log.OnRemovedFromTestSet(editorId);
                    if (localNativeExecutableFunction != null)
                    {
                        // The order matters here: the executable is taken out of the map and its
                        // removal is announced before its native reference is disavowed, so
                        // listeners still see a usable object.
                        RemoveExecutable(editorId);
                        NotifyExecutableRemoved(editorId, runtimeId, localNativeExecutableFunction);
                        localNativeExecutableFunction.DisavowReference();
                    }
                    else
                    {
                        // If no function matched, the id may belong to a loaded class, which is
                        // removed from the type map instead.
                        var localType = GetLocalType(editorId);
                        if (localType != null)
                        {
                            RemoveLocalType(editorId);
                            NotifyExecutableRemoved(editorId, runtimeId, localType);
                        }
                    }
                }
                catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
                {
                    NativeExecutionLibrary.Instance.Log.ReportError(4181651949u, e);
                    throw;
                }
            }, "OnRemovedFromTestSet");
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptions", Justification = "This is called from native code.")]
        private bool IsInByReferenceComponent(MarshallableExecutableId marshallableExecutableId)
        {
            try
            {
                var nativeExecutableId = marshallableExecutableId.ToManagedEditorId(TargetName);

                var extendedName = ExtendedQualifiedNameHelper.ParseDfirRootNameFromRuntimeString(nativeExecutableId.Name);
                return _isInByReferenceComponentDelegate(extendedName.Name);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                NativeExecutionLibrary.Instance.Log.ReportError(1242512964u, e);
                throw;
            }
        }

        private void NotifyExecutableRemoved(NativeExecutableId editorNameNativeExecutableId, NativeExecutableId runtimeNameNativeExecutableId, IExecutable removedExecutable)
        {
            OnExecutableInvalidated(editorNameNativeExecutableId, removedExecutable);
            // Clones only raise the invalidation; ExecutableRemoved is raised for non-clone
            // runtime names only.
            if (!runtimeNameNativeExecutableId.IsClone)
            {
                OnExecutableRemoved(runtimeNameNativeExecutableId.Name);
            }
        }

        /// <summary>
        /// Called when an executable is removed from the execution target.
        /// </summary>
        protected virtual void OnExecutableRemoved(string identity)
        {
            // The handler is copied to a local so that an unsubscribe on another thread between
            // the null check and the call cannot cause a null reference.
            var handler = ExecutableRemoved;
            handler?.Invoke(this, new ExecutableRemovedEventArgs(identity));
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptions", Justification = "This is called from native code.")]
        private void OnLogOutputMessage(string source, string message, int severity, bool highlightSource)
        {
            // This is queued with an always-valid check, so log messages are still delivered after
            // the target starts closing.
            UIDispatcher.BeginInvoke(PlatformDispatcher.AsyncOperationAlwaysValid, () =>
            {
                DebugHostSupport.LogMessage(new DebugMessage(source, (DebugMessageSeverity)severity, message, highlightSource));
            }, "OnLogOutputMessage");
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptions", Justification = "This is called from native code.")]
        private MgErr OnOpenVIReference(string viName, string componentName, bool isComponentRefThisComponentRef, bool restrictToVISourceMoc, out VIReference viReference)
        {
            // The out parameter is zeroed first, so that native code gets a null reference when
            // the deploy delegate throws.
            viReference = 0;
            try
            {
                return _deployFromSourceForOpenVIReferenceDelegate(viName, componentName, isComponentRefThisComponentRef, restrictToVISourceMoc, out viReference);
            }
            catch (InvalidOperationException e)
            {
                NativeExecutionLibrary.Instance.Log.ReportError(1303695608u, e);
                return MgErr.MgArgErr;
            }
        }

        /// <summary>
        /// Provides the ITopLevelExecutable corresponding to the native execution system currently running on
        /// the current thread.
        /// </summary>
        public ITopLevelExecutable ExecutableRunningOnThisThread
        {
            get
            {
                var nativeExecutableId = NativeExecutionLibrary.Instance.GetThreadCallerVIReference(TargetName);
                return GetLocalNativeExecutableFunction(nativeExecutableId);
            }
        }

        /// <summary>
        /// Loads the VI referenced by the provided buffer and assigns runtime and editor names to each VI.
        /// </summary>
        /// <param name="viBuffer">A flattended buffer of a single .vi.bin/.cxml file</param>
        /// <param name="runtimeEntityIdentity">RuntimeEntityIdentity containing the editor, runtime, and component name of the VI.</param>
        /// <param name="open">Whether this call should open the VI or just load it into memory.</param>
        /// <exception cref="CompileException"> This exception is thrown if the VI is not successfully created.</exception>
        /// <returns>The reference to the loaded VI.</returns>
        public VIReference LoadVIBuffer(NativeFlattenedObjectBuffer viBuffer,
                                                    IRuntimeEntityIdentity runtimeEntityIdentity,
                                                    bool open,
                                                    Dictionary<string, int> dataItemNameToIndexMaps,
                                                    INativeDataItemStorage[] dataItemStorageArray,
                                                    string panel)
        {
            string editorName = runtimeEntityIdentity.EditorName;
            string runtimeIdentity = runtimeEntityIdentity.RuntimeName;
            string componentName = runtimeEntityIdentity.ComponentName;

            // Loads are serialized because the creation action stored under editorName is read by
            // the OnAddedToTestSet callback that OpenVirtualInstrument or ReloadVirtualInstrument
            // triggers during this call.
            lock (_loadVIBufferLock)
            {
                NativeExecutableId execId = new NativeExecutableId(editorName, LVContext, componentName);
                // The action is keyed by editor name and removed before returning, so only
                // callbacks that fire during this load can create the executable.
                _createNativeExecutable[editorName] = (id, viRef) => AddExecutable(
                    execId, 
                    AllocateAndInitializeNativeExecutable(id, runtimeIdentity, viRef, dataItemNameToIndexMaps, dataItemStorageArray, panel));

                VIReference viReference = 0;
                var previousVersion = GetLocalNativeExecutableFunction(execId);
                if (previousVersion != null)
                {
                    // A VI that is reserved to run cannot be reloaded; the user sees the error
                    // with the root name parsed from the editor name.
                    if (previousVersion.CurrentSimpleExecutionState.IsReserved())
                    {
                        var givenName = ExtendedQualifiedNameHelper.ParseDfirRootNameFromRuntimeString(editorName);
                        throw new DeployFailedException(string.Format(
                            CultureInfo.CurrentCulture,
                            ErrorReportedFormattingStrings.CantReloadVIWhileRunReserved, 
                            givenName.Name.ToUserVisibleString()));
                    }

                    // Listeners are told about the old version and its clones are unloaded before
                    // its native reference is taken away and reused for the reload.
                    OnExecutableInvalidated(execId, previousVersion);
                    UnloadClones(editorName, componentName);
                    var oldViRef = previousVersion.DisavowReference();
                    // A zero old reference means nothing native is left to reload, so control
                    // falls through to a fresh open or create below.
                    if (oldViRef != 0)
                    {
                        viReference = NativeExecutionLibrary.Instance.ReloadVirtualInstrument(oldViRef, viBuffer);
                        if (viReference == 0)
                        {
                            throw new NationalInstruments.Compiler.CompileException("Unable to deploy VI: ".NotLocalized() + editorName);
                        }
                    }
                }
                
                // Here viReference is still zero either when there was no previous version or when
                // the previous one had no native reference.
                if (viReference == 0)
                {
                    if (open)
                    {
                        viReference = NativeExecutionLibrary.Instance.OpenVirtualInstrument(viBuffer, runtimeIdentity, LVContext);
                        if (viReference == 0)
                        {
                            throw new NationalInstruments.Compiler.CompileException("Unable to deploy VI: ".NotLocalized() + editorName);
                        }
                    }
                    else
                    {
                        // Without open, the executable is created directly with a zero VI
                        // reference, and zero is returned to the caller.
                        CreateNativeExecutable(execId, viReference);
                    }
                }

                var loaded = GetLocalNativeExecutableFunction(execId);
                if (loaded != null)
                {
                    loaded.DebugMaps = NativeExecutionLibrary.Instance.GetDebugMaps(viBuffer);
                }
                // The action is removed even on the successful path; the throws above skip this
                // line, which leaves the entry to be overwritten by the next load of the same
                // name.
                _createNativeExecutable.Remove(editorName);

                return viReference;
            }
        }

        /// <summary>
        /// Loads the class and opens this class's reference so the deployment system can be accessed even if nothing else has been deployed. Also associated the given editor name with this class.
        /// </summary>
        /// <param name="flattenedClass">A buffer of the flattened definitions for this class.</param>
        /// <param name="runtimeEntityIdentity">The EditorName and RuntimeName of the class.</param>
        /// <returns>A dataspace corresponding to the refnum for the new user data type.</returns>
        public LocalNativeExecutableType LoadClass(NativeFlattenedObjectBuffer flattenedClass, IRuntimeEntityIdentity runtimeEntityIdentity)
        {
            string runtimeName = runtimeEntityIdentity.RuntimeName;
            string editorName = runtimeEntityIdentity.EditorName;
            string componentName = runtimeEntityIdentity.ComponentName;
            // The class is loaded natively under its runtime name, while the managed type map is
            // keyed by editor name.
            NativeExecutionLibrary.Instance.LoadClass(flattenedClass, runtimeName, LVContext);
            LocalNativeExecutableType localType = new LocalNativeExecutableType(this, UIDispatcher, editorName, runtimeName, LVContext);
            LocalNativeExecutableType oldType;
            NativeExecutableId identity = new NativeExecutableId(editorName, LVContext, componentName);
            lock (_executionTypeMap)
            {
                // Any older type with the same editor name is reported invalid and then replaced;
                // it is not disposed here.
                if (_executionTypeMap.TryGetValue(editorName, out oldType))
                {
                    OnExecutableInvalidated(identity, oldType);
                }
                _executionTypeMap[editorName] = localType;
            }

            // The creation event is raised outside the map lock, so handlers that read the map
            // cannot deadlock against it.
            OnExecutableCreated(identity, localType);

            return localType;
        }

        public void LoadApplicationComponent(string applicationPath, string editorName, string runtimeName)
        {
            var component = new LocalApplicationComponentExecutable(applicationPath, editorName, runtimeName, this);
            OnExecutableCreated(component, editorName.ToEnumerable(), containsExecutionSystems: false);
        }

        /// <summary>
        /// Frees the reference created when the class is loaded.
        /// </summary>
        /// <param name="runtimeClassName">
        /// This is the runtime name of the class (includes _ClassAlwaysRunning and external refnum extensions for 
        /// disambiguation within deployment system).
        /// </param>
        public void UnloadClass(string runtimeClassName)
        {
            // Any native error except MgNoErr becomes a DeployFailedException that reports both
            // the code and the class name.
            MgErr closeError = NativeExecutionLibrary.Instance.UnloadClass(runtimeClassName, LVContext);
            if (closeError != MgErr.MgNoErr)
            {
                throw new DeployFailedException(string.Format(
                    CultureInfo.CurrentCulture,
                    ErrorReportedFormattingStrings.UnloadClassError,
                    closeError,
                    runtimeClassName));
            }
        }

        /// <summary>
        /// Close references for all of the user data structures created by this target.
        /// </summary>
        private void CloseAllClassReferences()
        {
            lock (_executionTypeMap)
            {
                // Types are disposed while the lock is held and the map is then cleared, so no
                // lookup can return a type that has already been disposed.
                foreach (var localNativeExecutableType in _executionTypeMap.Values)
                {
                    localNativeExecutableType.Dispose();
                }

                _executionTypeMap.Clear();
            }
        }

        /// <summary>
        /// Get the type corresponding to the editor class name from the user data structure list.
        /// </summary>
        /// <param name="className">Identifier for the user data structure of interest.</param>
        /// <returns>The LocalNativeExecutableType corresponding the the supplied editor name</returns>
        private LocalNativeExecutableType GetAlreadyLoadedTypeByEditorName(string className)
        {
            lock (_executionTypeMap)
            {
                LocalNativeExecutableType type;
                _executionTypeMap.TryGetValue(className, out type);
                return type;
            }
        }

        /// <summary>
        /// Loads a project library managed dll into the target associated with the supplied name.
        /// </summary>
        /// <param name="targetName">The fully qualified run-time target name.</param>
        /// <returns>A token that represents the loaded library.</returns>
        public ExecutableComponentToken LoadInteractiveComponent(
            string componentIdentity,
            NationalInstruments.Core.QualifiedName targetName,
            string componentName,
            string componentPath,
            string[] encodedMemberNames,
            string[] encodedTopLevelMemberNames,
            string[] encodedExportedMemberNames)
        {
            ExecutableComponentToken executableComponentToken = GetAlreadyLoadedComponent(componentIdentity);
            // The first load of an identity caches its token; later calls reload through the
            // cached token, and the map keeps the original token even if the reload returns a
            // different one.
            if (executableComponentToken == InvalidComponentToken)
            {
                // This is a brand new component, not already loaded. Load it and cache it for easy lookup when being unloaded later
                executableComponentToken = NativeExecutionLibrary.Instance.LoadInteractiveComponent(LVContext, targetName, componentName, componentPath, encodedMemberNames, encodedTopLevelMemberNames, encodedExportedMemberNames);
                // Add throws if the identity is already present. _executionComponentMap is used
                // without a lock, unlike _executionTypeMap.
                _executionComponentMap.Add(componentIdentity, executableComponentToken);
            }
            else
            {
                executableComponentToken = NativeExecutionLibrary.Instance.ReloadInteractiveComponent(LVContext, executableComponentToken, targetName, componentName, componentPath, encodedMemberNames, encodedTopLevelMemberNames, encodedExportedMemberNames);
            }
            return executableComponentToken;
        }

        public ExecutableComponentToken GetAlreadyLoadedComponent(string identity)
        {
            ExecutableComponentToken result;      
            return _executionComponentMap.TryGetValue(identity, out result) ? result : InvalidComponentToken;
        }

        private bool CreateNativeExecutable(NativeExecutableId id, VIReference reference)
        {
            // Returns false when LoadVIBuffer did not register an action for this name, which is
            // how callers tell an executable created here apart from one that was not.
            if (!_createNativeExecutable.TryGetValue(id.Name, out Action<NativeExecutableId, VIReference> execCreationAction))
            {
                return false;
            }

            execCreationAction(id, reference);
            return true;
        }

        /// <summary>Create native executable function given an ID and VI reference but not initialize it.</summary>
        /// <returns>Uninitialized native method</returns>
        protected virtual LocalNativeExecutableFunction AllocateNativeExecutable(NativeExecutableId id, string runtimeIdentity, VIReference reference)
        {
            return new LocalNativeExecutableFunction(id, runtimeIdentity, reference, this);
        }

        private LocalNativeExecutableFunction AllocateAndInitializeNativeExecutable(NativeExecutableId id, string runtimeIdentity, VIReference reference, Dictionary<string, int> dataItemNameToIndexMaps, INativeDataItemStorage[] dataItemStorageArray, string panel)
        {
            var func = AllocateNativeExecutable(id, runtimeIdentity, reference);
            // The dataspace is created for the new function and handed to Initialize, so the
            // function is fully set up before the creation action adds it to the map.
            var dataspace = LocalNativeDataspace.Create(
                reference,
                func,
                dataItemNameToIndexMaps,
                dataItemStorageArray);
            func.Initialize(dataspace, panel);

            return func;
        }

        /// <summary>
        /// Loads the VI referenced by the provided buffer and assigns runtime and editor names to each VI.
        /// </summary>
        /// <param name="viBuffer">The fully qualifed name of the buffer's contents.</param>
        /// <param name="runtimeEntityIdentity">RuntimeEntityIdentity containing the editor, runtime, and component name of the VI.</param>
        /// <param name="open">Indicates whether the VI should be in an open or closed state.</param>
        /// <exception cref="CompileException"> This exception is thrown if the VI is not successfully created</exception>
        /// <returns>The VIReference to the loaded VI.</returns>
        public VIReference LoadVIBuffer(ManagedFlattenedObjectBuffer viBuffer, IRuntimeEntityIdentity runtimeEntityIdentity, bool open, Dictionary<string, int> dataItemNameToIndexMaps, INativeDataItemStorage[] dataItemStorageArray, string panel)
        {
            // Managed buffers are turned into native buffers and then take the same path as the
            // native overload.
            return LoadVIBuffer(viBuffer.AllocateNativeFlattenedObjectBuffer(NativeExecutionLibrary.Instance), runtimeEntityIdentity, open, dataItemNameToIndexMaps, dataItemStorageArray, panel);
        }

        public VIReference GetAlreadyLoadedVI(IRuntimeEntityIdentity runtimeEntityIdentity)
        {
            // GetLocalNativeExecutableFunction returns null for an unknown or non-function
            // executable, in which case this call throws.
            return GetLocalNativeExecutableFunction(runtimeEntityIdentity.EditorName, runtimeEntityIdentity.ComponentName).GetVIReference();
        }

        /// <summary>
        /// Unloads all of the VIs associated with this target.
        /// </summary>
        public override void UnloadAllVIs()
        {
            // Async disposal is enabled on every function under the executable map's own access
            // before the base class unloads them.
            NativeRuntimeExecutionTarget.PerformActionOnExecutableMap((executionMap, removedExecutions) =>
            {
                foreach (var executable in executionMap.Values.OfType<LocalNativeExecutableFunction>())
                {
                    executable.EnableAsyncDispose();
                }
            });

            base.UnloadAllVIs();
        }

        /// <summary>
        /// Closes the native context.
        /// </summary>
        protected override void DisposeLVContext()
        {
            NativeExecutionLibrary.Instance.DisposeLVContext(LVContext);
        }

        /// <summary>
        /// This method allows the NativeTarget to teardown upon closing of a project to prevent problems associated with memory management
        /// and interaction between managed and native code.
        /// </summary>
        public override void Uninitialize()
        {
            // The context is read into a local for the null check; the lines after it read the
            // property again.
            var localLVContext = LVContext;
            if (!localLVContext.IsNull())
            {
                // Unregister lifetime callbacks
                NativeExecutionLibrary.Instance.UnregisterLifetimeCallbacks(LVContext);
                RemoveFromTargetContextMap(LVContext);
            }

            CloseAllClassReferences();

            // Base class might try to access certain fields in LocalNativeExecutableFunction objects, so it should happen before we null some of them out.
            base.Uninitialize();

            // Closing is marked only after the base teardown, so the validity checks in callbacks
            // still pass while base.Uninitialize runs.
            lock (_closingLock)
            {
                _closing = true;
            }

            lock (_initializationLock)
            {
                // A target that was never initialized keeps its editor delegates; only an
                // initialized target has them cleared.
                if (!_initialized)
                {
                    return;
                }
            }

            // Clearing these delegates releases the editor objects they reference; any native
            // callback that still arrives after this point finds a null delegate.
            _deployFromSourceForOpenVIReferenceDelegate = null;
            _getProjectPathDelegate = null;
            _getComponentPathDelegate = null;
            _isInByReferenceComponentDelegate = null;
        }

        /// <summary>
        /// Method called for a dynamic call from a VI to the interface. This method will assert if the callee is of the
        /// incorrect type.
        /// </summary>
        /// <param name="caller">VI from which the call was made.</param>
        /// <param name="callee">VI that was called.</param>
        /// <param name="callIdentifier">Unqualified name that represents the invocation, not available.</param>
        /// <param name="cloneNumberOut">Clone number of interest (used when attempting to allow multiple calls to re-entrant VIs).</param>
        public override ITopLevelExecutable GetStatefulFunctionClone(ITopLevelExecutable caller, 
                                                                            ITopLevelExecutable callee, 
                                                                            string callIdentifier,
                                                                            out int? cloneNumberOut)
        {
            cloneNumberOut = default(int?);
            var callingNativeExecutable = caller as LocalNativeExecutableFunction;
            var calledNativeExecutable = callee as LocalNativeExecutableFunction;

            if (callingNativeExecutable == null || calledNativeExecutable == null)
            {
                throw new ArgumentException("Only NativeExecutables can be passed to the NativeTarget.");
            }

            // The clone number comes from the caller-callee pair and the call identifier; 0 means
            // there is no clone for this call.
            var cloneNumber = LocalNativeExecutableFunction.GetCloneNumberForReferencedVIOrClone(callingNativeExecutable, calledNativeExecutable, callIdentifier);
            cloneNumberOut = cloneNumber;

            if (cloneNumber == 0)
            {
                // No clone should be in this case, as the calledNativeExecutable is not conditional dependency which creates new clones
                // or it is a conditional dependency but the dependency state is FALSE, this instance is not included
                return null;
            }

            // don't check whether the callee is reserved so clump will go through even if all states are reserved
            var cloneId = new NativeExecutableId(((IExecutable)callee).CompiledName,
                cloneNumber, LVContext, calledNativeExecutable.NativeExecutableId.CompiledComponentName);

            // The clone is fetched, or created if missing, synchronously, so the caller gets it
            // back directly instead of waiting on a task.
            return TryGetOrCreateNativeExecutableSynchronous(cloneId);
        }
    }
}
