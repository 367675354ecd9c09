using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using System.Threading.Tasks;
using NativeExecutableId = NationalInstruments.Restricted.NativeTarget.Runtime.NativeExecutableId;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.MocCommon;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Marshaling;
using NationalInstruments.Restricted.NativeTarget;
using NationalInstruments.Restricted.NativeTarget.Runtime;
using DebugMessage = NationalInstruments.Core.DebugMessage;
using IDebugMessage = NationalInstruments.Core.IDebugMessage;
using VIReference = NationalInstruments.ExecutionFramework.VIReference;

namespace NationalInstruments.NativeTarget
{
  /// <summary>
  /// This class represents a base class for all native targets.
  /// </summary>
  public abstract class NativeExecutionTarget : ExecutionTarget, INativeRuntimeExecutionTarget, ITargetTypeSerializer, IApplicationReferenceProvider
  {
    #region Construction

    private NationalInstruments.Core.QualifiedName _targetName;

    /// <summary>
    /// Constructor for NativeExecutionTarget
    /// </summary>
    /// <param name="targetName"></param>
    /// <param name="runtimeExecutionTarget"></param>
    protected NativeExecutionTarget(QualifiedName targetName, NativeRuntimeExecutionTarget runtimeExecutionTarget) : base(runtimeExecutionTarget)
    {
      TargetName = targetName;
      // The subscription is to an event on the runtime target and is removed in Uninitialize;
      // without that removal the runtime target keeps this instance reachable and keeps raising
      // creation events into it.
      NativeRuntimeExecutionTarget.ExecutableCreatedEventHandler += OnExecutableCreatedEventHandler;
    }

    private void OnExecutableCreatedEventHandler(object sender, ExecutableCreatedEventArgs e)
    {
      // Executables raised by the runtime are reported under their compiled name only, unlike
      // OnExecutableCreated(NativeExecutableId, ...), which reports both the name and the document
      // name.
      OnExecutableCreated(e.Executable, new[] { e.Executable.CompiledName}, e.IsClone);
    }

    #endregion

    #region Threading

    /// <summary>
    /// The Dispatcher instance to which calls to UI properties (such as the
    /// SelectedModel) should be made. This dispatcher Instance is tied to the UI thread that isn't
    ///  the LabVIEW thread this should be used for receiving and sending messages to the UI.
    /// </summary>
    protected internal PlatformDispatcher UIDispatcher => Host.Dispatcher;

    #endregion

    #region Properties

    /// <summary>
    /// The CompositionHost for this execution target.
    /// </summary>
    public override ICompositionHost Host => NativeRuntimeExecutionTarget.Host;

    /// <summary>
    /// The name of the target in the LabVIEW choose target control
    /// </summary>
    public QualifiedName TargetName
    {
        get { return _targetName; }
        set { _targetName = value; }
    }

    /// <summary>
    /// The execution target base for the native target that this target is built on.
    /// </summary>
    protected NativeRuntimeExecutionTarget NativeRuntimeExecutionTarget => (NativeRuntimeExecutionTarget)base.RuntimeExecutionTarget;

    #endregion

    #region Member Functions

    #region Get Native Method Functions

    /// <summary>
    /// Gets an instance of executable based on the NativeExecutableId provided.  If an instance
    /// is not available, then one is loaded.  After the load is complete the instance is returned.
    /// The method is a blocking call.
    /// </summary>
    /// <param name="nativeExecutableId">
    /// Identifier of the native executable.
    /// </param>
    /// <returns>
    /// Returns the pointer to the native entry point.
    /// </returns>
    [Obsolete("Use TryGetOrCreateNativeExecutableSynchronous or TryGetNativeExecutable instead.")]
    public NativeTopLevelPanelExecutable DeprecatedGetNativeExecutable(NativeExecutableId nativeExecutableId)
    {
      return NativeRuntimeExecutionTarget.DeprecatedGetNativeExecutable(nativeExecutableId);
    }


    [Obsolete("Use TryGetOrCreateNativeExecutableSynchronous instead.")]
    public NativeTopLevelPanelExecutable GetOrCreateNativeExecutable(MarshallableExecutableId marshallableExecutableId)
    {
        // The marshallable id is turned into an editor-side id qualified by TargetName, so the
        // same marshallable id resolves differently on targets with different names.
        var managedExecutableId = marshallableExecutableId.ToManagedEditorId(TargetName);
        return GetOrCreateNativeExecutable(managedExecutableId);
    }

    /// <summary>
    /// Get or Load the entry point given the integral identity of the entry point provided.
    /// </summary>
    /// <param name="nativeExecutableId">
    /// Unique Integral Identity of the Entry Point.
    /// </param>
    /// <returns>
    /// The entry point for this entry point provided.  This method is thread safe and
    /// ensures that only one load is ever done for a given entry point.  If another thread
    /// already has an entry point fetch in progress then this thread will block until
    /// the other thread completes.
    /// </returns>
    [Obsolete("Use TryGetOrCreateNativeExecutableSynchronous instead.")]
    public NativeTopLevelPanelExecutable GetOrCreateNativeExecutable(NativeExecutableId nativeExecutableId)
    {
      return NativeRuntimeExecutionTarget.GetOrCreateNativeExecutable(nativeExecutableId);
    }


    public NativeTopLevelPanelExecutable TryGetOrCreateNativeExecutableSynchronous(MarshallableExecutableId marshallableExecutableId)
    {
        // Same conversion as the obsolete overload; only the lookup that follows differs.
        NativeExecutableId managedExecutableId = marshallableExecutableId.ToManagedEditorId(TargetName);
        return TryGetOrCreateNativeExecutableSynchronous(managedExecutableId);
    }

    public NativeTopLevelPanelExecutable TryGetOrCreateNativeExecutableSynchronous(NativeExecutableId nativeExecutableId)
    {
      return NativeRuntimeExecutionTarget.TryGetOrCreateNativeExecutableSynchronous(nativeExecutableId);
    }

    public NativeTopLevelPanelExecutable GetOrCreateNativeExecutableSynchronous(NativeExecutableId nativeExecutableId)
    {
      return NativeRuntimeExecutionTarget.GetOrCreateNativeExecutableSynchronous(nativeExecutableId);
    }

    public Task<NativeTopLevelPanelExecutable> GetOrCreateNativeExecutableAsync(NativeExecutableId nativeExecutableId)
    {
      return NativeRuntimeExecutionTarget.GetOrCreateNativeExecutableAsync(nativeExecutableId);
    }

    /// <summary>
    /// Removes the executable from the cache.
    /// </summary>
    /// <param name="id"></param>
    protected void RemoveExecutable(NativeExecutableId id)
    {
      // Only the cache entry is removed here; nothing is aborted, disposed or reported as
      // invalidated, unlike UnloadFunction.
      NativeRuntimeExecutionTarget.RemoveExecutable(id);
    }

    #endregion

    #region LVContext Related Functions

    /// <summary>
    /// Provides a reference to the LVContext for this target.
    /// </summary>
    public virtual NativeLVContext LVContext { get; protected set; }

    /// <summary>
    /// Provides the reference to this app instance for the external code to link to this instance.
    /// </summary>
    public ApplicationReference ApplicationReference => NativeRuntimeExecutionLibrary.Instance.GetApplicationReferenceFromContext(LVContext);

    #endregion

    #region Find Executable Related Functions

    /// <summary>
    /// Finds an existing instance of the function by the given predicate.
    /// </summary>
    /// <param name="predicate">
    /// Predicate with which function instance is selected.
    /// </param>
    /// <returns>
    /// All of the functions that where found by the given predicate.
    /// </returns>
    public virtual IEnumerable<ITopLevelExecutable> FindExecutableByPredicate(Func<ITopLevelExecutable, bool> predicate)
    {
      return NativeRuntimeExecutionTarget.FindExecutable(predicate);
    }

    /// <summary>
    /// Fire the Event for when an Executable is created.
    /// </summary>
    /// <param name="nativeExecutableId">
    /// The native execution target executable id associated with the object.
    /// </param>
    /// <param name="executable">
    /// The Executable that was created.
    /// </param>
    protected void OnExecutableCreated(NativeExecutableId nativeExecutableId, IExecutable executable)
    {
      OnExecutableCreated(executable, new[]
                                        {
                                          nativeExecutableId.Name,
                                          nativeExecutableId.GetDocumentName()
                                        },
                          nativeExecutableId.IsClone);
    }

    /// <summary>
    /// Fire the Event for when an Executable is invalidated.
    /// </summary>
    /// <param name="nativeExecutableId">
    /// The native execution target executable id associated with the object.
    /// </param>
    /// <param name="executable">
    /// The Executable that was invalidated.
    /// </param>
    protected void OnExecutableInvalidated(NativeExecutableId nativeExecutableId, IExecutable executable)
    {
      base.OnExecutableInvalidated(executable,
                                    new[]
                                      {
                                        nativeExecutableId.Name,
                                        nativeExecutableId.GetDocumentName()
                                      });
    }

    #endregion

    #region Event Handler Callback

    /// <summary>
    /// Event Handler set on the informational dialog log for sending all
    /// messages that are deposited on the debug manager can be sent to
    /// the information dialog log. This event handler gets called on
    /// the labview thread so is invokes to the UI thread.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="message"></param>
    /// <param name="severity"></param>
    /// <param name="highlightSource"></param>
    private void OnLogOutputMessage(string source, string message, int severity, bool highlightSource)
    {
      // The handler runs on the LabVIEW thread, so logging is queued to the UI dispatcher rather
      // than done inline; the severity integer is cast directly to DebugMessageSeverity, so the
      // caller must pass values that match that enumeration.
      UIDispatcher.BeginInvoke(PlatformDispatcher.AsyncOperationAlwaysValid,
        () => DebugHostSupport.LogMessage(new DebugMessage(source, (DebugMessageSeverity)severity, message, highlightSource)),
        "OnLogOutputMessage");
    }

    #endregion

    #region Clone related functions

    /// <summary>
    /// This method returns named the clone path for a particular clone of the executable.
    /// </summary>
    /// <param name="executable">
    ///  The native executable whose clone path is requested.
    /// </param>
    public override IEnumerable<CallStackEntry> GetClonePath(ITopLevelExecutable executable)
    {
      // Only NativeTopLevelPanelExecutable instances carry a clone path on this target; any other
      // executable, including null, throws ArgumentException.
      if (!(executable is NativeTopLevelPanelExecutable nativeExecutable))
      {
        throw new ArgumentException("Only NativeExecutables can be passed to the NativeTarget.");
      }

      IEnumerable<CallStackEntry> path = nativeExecutable.GetClonePath(TargetName);
      List<CallStackEntry> returnPath = new List<CallStackEntry>();

      foreach (CallStackEntry entry in path)
      {
        // Entries arrive with runtime VI names and are rebuilt with editor names so callers can
        // match them against editor models; caller identifier, clone number and component name are
        // copied unchanged.
        string availableVIManaged = ExtendedQualifiedNameHelper.RuntimeNameToEditorName(entry.VIName, TargetName);

        CallStackEntry newEntry = new CallStackEntry(availableVIManaged, entry.CallerIdentifier, entry.CloneNumber, entry.CompiledComponentName);
        returnPath.Add(newEntry);
      }
      return returnPath;
    }

    /// <summary>
    /// Gets all of the running clones of the executable.  If the executable is the mastered version of the
    /// executable then all of the clones will be returned.
    /// </summary>
    /// <param name="masterExecutable">
    ///  This is the managed entry point identity of the VI within the particular target.
    /// </param>
    /// <returns>
    /// Collection of all of the executables for each clone.
    /// </returns>
    override public IEnumerable<ITopLevelExecutable> GetAllClones(ITopLevelExecutable masterExecutable)
    {
      List<ITopLevelExecutable> allClones = new List<ITopLevelExecutable>();

      // Anything other than LocalNativeExecutableFunction yields an empty list rather than an
      // error.
      if (masterExecutable is LocalNativeExecutableFunction masterAsNativeExecutable)
      {
        // Clones are enumerated only from the master: a clone, or a master with no VI reference,
        // returns an empty list.
        if (!masterAsNativeExecutable.NativeExecutableId.IsClone && masterAsNativeExecutable.VIReference != VIReference.NullReference)
        {
          IEnumerable<CloneVIInfo> allClonesNumbers = NativeRuntimeExecutionLibrary.Instance.GetAllClones(masterExecutable.RuntimeName, LVContext);

          foreach (CloneVIInfo cloneInfo in allClonesNumbers)
          {
            // Each clone id reuses the master's compiled name and component name, so only the
            // clone number distinguishes them.
            NativeExecutableId cloneExecutableId = new NativeExecutableId (masterExecutable.CompiledName, cloneInfo.CloneNumber,
              LVContext, masterExecutable.CompiledComponentName);
            ITopLevelExecutable cloneExecutable = TryGetOrCreateNativeExecutableSynchronous(cloneExecutableId);
            // Clones that cannot be obtained are silently skipped, so the result may be shorter
            // than the runtime's clone list.
            if (cloneExecutable != null)
              allClones.Add(cloneExecutable);
          }
        }
      }
      return allClones;
    }

    /// <summary>
    /// Gets all of the running clones of the executable asynchronously.  If the executable is the mastered version of the
    /// executable then all of the clones will be returned.
    /// </summary>
    /// <param name="masterExecutable">
    ///  This is the managed entry point identity of the VI within the particular target.
    /// </param>
    override public async Task<IEnumerable<ITopLevelExecutable>> GetAllClonesAsync(ITopLevelExecutable masterExecutable)
    {
      List<ITopLevelExecutable> allClones = new List<ITopLevelExecutable>();

      if (masterExecutable is LocalNativeExecutableFunction masterAsNativeExecutable)
      {
        if (!masterAsNativeExecutable.NativeExecutableId.IsClone && masterAsNativeExecutable.VIReference != VIReference.NullReference)
        {
          IEnumerable<CloneVIInfo> allClonesNumbers = NativeRuntimeExecutionLibrary.Instance.GetAllClones(masterExecutable.RuntimeName, LVContext);
          foreach (CloneVIInfo cloneInfo in allClonesNumbers)
          {
            NativeExecutableId cloneExecutableId = new NativeExecutableId (masterExecutable.CompiledName, cloneInfo.CloneNumber,
              LVContext, masterExecutable.CompiledComponentName);
            ITopLevelExecutable cloneExecutable = await GetOrCreateNativeExecutableAsync(cloneExecutableId);
            if (cloneExecutable == null)
            {
              // Unlike the synchronous version, a null clone is logged and still added, so callers
              // of the async method must tolerate null entries.
              Log.ReportError(0, $"Got null clone executable for {cloneExecutableId}");
            }

            allClones.Add(cloneExecutable);
          }
        }
      }
      return allClones;
    }

   /// <summary>
    /// When cloning a stateless function we need to pass in the clone number that the caller function has as most functions
    /// can not call self themselvels at runtime (ok, this is not entirely true but it is often the case).
    /// </summary>
    /// <param name="executable">
    /// </param>
    /// <param name="cloneNumber">
    /// This is the clone number of the caller for the stateless function.
    /// </param>
    /// <returns>
    /// This is the executable that is being cloned for that stateless function.
    /// </returns>
    public override ITopLevelExecutable GetStatelessFunctionClone(ITopLevelExecutable executable, int cloneNumber)
    {
      // The clone number is the caller's, not one allocated for the callee, so a stateless
      // function invoked from clone N resolves to clone N of itself.
      NativeExecutableId cloneExecutableId = new NativeExecutableId(executable.CompiledName, cloneNumber, LVContext, executable.CompiledComponentName);
      return TryGetOrCreateNativeExecutableSynchronous(cloneExecutableId);
    }

    #endregion

    #region Unflattening Related Methods

    /// <summary>
    /// Creates the string representation of the type for passing through the runtime
    /// implementation.
    /// </summary>
    /// <param name="type">
    /// The managed type we are creating the proper string representation for.
    /// </param>
    /// <param name="topLevelTypeName">
    /// The type string for the target that we would push information to.
    /// </param>
    /// <returns>
    /// The string representation of the type.
    /// </returns>
    public string CreateRuntimeTypeString(NIType type, string topLevelTypeName)
    {
      return null;
    }

    /// <summary>
    /// Creates the string representation of the value for passing through the runtime
    /// implementation.
    /// </summary>
    /// <param name="type">
    /// The type of the managed value passed in the value field.
    /// </param>
    /// <param name="value">
    /// The managed value.
    /// </param>
    /// <returns>
    /// The string representation of the value.
    /// </returns>
    public string CreateRuntimeValueString(NIType type, object value)
    {
      return null;
    }

    public object UnflattenToManagedData(string flattenedType, string flattenedValue)
    {
      // The marshaler is built per call from the shared JSON type serializer and the current
      // LVContext.
      NativeMarshal marshaler = new NativeMarshal(NativeExecutionLibrary.Instance, Host.GetSharedExportedValue<IJsonTypeSerialization>(), LVContext);
      // Both arguments are Base64 text; invalid Base64 throws FormatException before any native
      // allocation is made.
      byte[] flattenedValueArray = Convert.FromBase64String(flattenedValue);
      // The native type is disposed when the using block ends, after the managed value has been
      // extracted.
      using (NativeDataType nativeDataType = NativeExecutionLibrary.Instance.UnflattenNativeDataType(LVContext, Convert.FromBase64String(flattenedType)))
      {
        // The buffer is allocated for the unflattened type and then filled from offset 0 of the
        // decoded value bytes.
        IntPtr tdrDataBuffer = NativeExecutionLibrary.Instance.AllocateTdrDataBuffer(nativeDataType, false);
        NativeExecutionLibrary.Instance.UnflattenDataToTdrDataPointer(flattenedValueArray, flattenedValueArray.Length, 0, nativeDataType, tdrDataBuffer);
        // The buffer wrapper must be built from the same native type the buffer was allocated for,
        // so the managed conversion reads the layout the data was written with.
        using (NativeDataBuffer nativeDataBuffer = NativeDataBuffer.CreateNativeDataBuffer(marshaler, tdrDataBuffer, nativeDataType))
        {
          return nativeDataBuffer.GetManagedValue();
        }
      }
    }
    #endregion

    /// <summary>
    /// Provides the application reference provider for this execution target.
    /// </summary>
    public override IApplicationReferenceProvider ApplicationReferenceProvider => this;

    /// <summary>
    /// Base method to flatten / unflatten type and value data.
    /// </summary>
    public override ITargetTypeSerializer TargetTypeSerializer => this;

    /// <summary>
    /// Property the specifies whether or not this execution target is a simulation or live
    /// execution target.
    /// </summary>
    public override bool IsSimulationTarget => false;

    /// <summary>
    /// Marshaler implementation for the runtime.
    /// </summary>
    public NativeMarshal Marshaler => NativeRuntimeExecutionTarget.Marshaler;

    /// <summary>
    /// Free this vi using its runtimeName and all of its visible information
    /// </summary>
    /// <param name="functionName"></param>
    /// <param name="compiledComponentName"></param>
    public override void UnloadFunction(string functionName, string compiledComponentName)
    {
      // Clones are unloaded first, then the master under clone number 0.
      UnloadClones(functionName, compiledComponentName);
      NativeExecutableId viIdentity = GetNativeExecutableId(functionName, compiledComponentName);
      DisposeExecutionVIMapVIs((executionVIMap, disposeList) =>
                                {
                                  // A master that is not in the map is ignored, so unloading an
                                  // unloaded function does nothing.
                                  if (executionVIMap.ContainsKey(viIdentity))
                                  {
                                    disposeList.Add(executionVIMap[viIdentity]);
                                    executionVIMap.Remove(viIdentity);
                                  }
                                });
    }

    /// <summary>
    /// Adds an  executable to the internal map using the providied
    /// entry point identity as the key.
    /// </summary>
    /// <param name="execId"></param>
    /// <param name="executableFunction"></param>
    protected void AddExecutable(NativeExecutableId execId, NativeTopLevelPanelExecutable executableFunction)
    {
      // The runtime map returns any executable it replaced under the same id; that one is disposed
      // through DoDisposeExecutable so it is not left orphaned.
      NativeTopLevelPanelExecutable previous = NativeRuntimeExecutionTarget.AddExecutable(execId, executableFunction);
      if (previous != null)
      {
        DoDisposeExecutable(execId, previous);
      }
    }

    protected abstract void DoDisposeExecutable(NativeExecutableId executableId,
      NativeTopLevelPanelExecutable executableFunction);

     /// <summary>
    /// Gets an instance of executable based on the NativeExecutableId provided.  If an instance
    /// is not available then null is returned.
    /// </summary>
    /// <param name="nativeExecutableId">
    /// Identifier of the native executable.
    /// </param>
    /// <returns>
    /// Returns the pointer to the native entry point, if nothing is found then null is returned.
    /// </returns>
    protected internal NativeTopLevelPanelExecutable TryGetNativeExecutable(NativeExecutableId nativeExecutableId)
    {
      return NativeRuntimeExecutionTarget.TryGetNativeExecutable(nativeExecutableId);
    }

    /// <summary>
    /// Disposes all the executables in the execution VI Map using the action provided by the
    /// callee.
    /// </summary>
    /// <param name="action">
    /// An Action<Dictionary<NativeExecutableId, NativeTopLevelPanelExecutable>> that takes in a
    /// collection that will be disposed.
    /// </param>
    /// <returns>
    /// Returns all the NativeTopLevelPanelExecutables that have been disposed.
    /// </returns>
    private IEnumerable<NativeTopLevelPanelExecutable> DisposeExecutionVIMapVIs(ExecutionVIMapDisposer action)
    {
      IEnumerable<NativeTopLevelPanelExecutable> functions = NativeRuntimeExecutionTarget.PerformActionOnExecutableMap(action);
      // Running executables are aborted before any is disposed; ToList takes the snapshot before
      // the loop starts aborting.
      foreach (var vi in functions.Where(vi => vi.IsRunInProgressAsTopLevel).ToList())
      {
        try
        {
          // An ExecutionException from Abort is swallowed so one failed abort does not stop the
          // others from being invalidated and disposed.
          vi.Abort();
        }
        catch (ExecutionException)
        {
        }
      }
      foreach (var vi in functions)
      {
        // The invalidation id is rebuilt with clone number 0 from the compiled name, so clones are
        // reported under their master's id.
        OnExecutableInvalidated(GetNativeExecutableId(vi.CompiledName, vi.CompiledComponentName), vi);
        vi.Dispose();
      }
      return functions;
    }

    /// <summary>
    /// Frees all of the vis loaded.
    /// </summary>
    public virtual void UnloadAllVIs()
    {
      DisposeExecutionVIMapVIs((executionVIMap, disposeList) =>
                                {
                                  disposeList.AddRange(executionVIMap.Select(entry => entry.Value));
                                  executionVIMap.Clear();
                                });
    }

    /// <summary>
    /// Frees a specific clone (or all of the clones) of the VI and all of its visible information
    /// </summary>
    /// <param name="executableName"></param>
    /// <param name="compiledComponentName"></param>
    /// <returns></returns>
    protected IEnumerable<NativeTopLevelPanelExecutable> UnloadClones(string executableName, string compiledComponentName)
    {
      // Clone numbering starts at 1, since 0 is the master id built by the two-argument
      // GetNativeExecutableId.
      int cloneNumber = 1;
      NativeExecutableId viIdentity = GetNativeExecutableId(executableName, cloneNumber, compiledComponentName);
      return DisposeExecutionVIMapVIs((executionVIMap, disposeList) =>
                                       {
                                         // Clones are removed in order 1, 2, 3, ... and removal
                                         // stops at the first missing number; for example, with
                                         // clones 1, 2 and 4 present, only 1 and 2 are unloaded.
                                         while (executionVIMap.ContainsKey(viIdentity))
                                         {
                                           disposeList.Add(executionVIMap[viIdentity]);
                                           executionVIMap.Remove(viIdentity);
                                           viIdentity = GetNativeExecutableId(executableName, ++cloneNumber, compiledComponentName);
                                         }
                                       });
    }

    /// <summary>
    /// Gets the Native Executable ID of the toplevel executable that is associated
    /// with the entry point identity provided.
    /// </summary>
    /// <param name="executableName"></param>
    /// <param name="compiledComponentName"></param>
    /// <returns>
    /// The Native Executable ID of the toplevel executable associated with the entry
    /// point identity provided.
    /// </returns>
    protected NativeExecutableId GetNativeExecutableId(string executableName, string compiledComponentName)
    {
      // Clone number 0 identifies the master executable.
      return new NativeExecutableId(executableName, 0, LVContext, compiledComponentName);
    }

    /// <summary>
    /// Gets the Native Executable ID of the toplevel executable that is associated
    /// with the entry point identity provided.
    /// </summary>
    /// <param name="executableName"></param>
    /// <param name="cloneNumber"></param>
    /// <param name="compiledComponentName"></param>
    /// <returns>
    /// The Native Executable ID of the toplevel executable associated with the entry
    /// point identity provided.
    /// </returns>
    protected NativeExecutableId GetNativeExecutableId(string executableName, int cloneNumber, string compiledComponentName)
    {
      return new NativeExecutableId(executableName, cloneNumber, LVContext, compiledComponentName);
    }

    /// <summary>
    /// Gets the executable is a function is currently running as a result of another VI running.
    /// </summary>
    /// <param name="caller"></param>
    /// <param name="callee"></param>
    /// <param name="modelIdentifier"></param>
    /// <param name="cloneNumberOut"></param>
    public override ITopLevelExecutable GetRunningFunctionCloneFromCaller(ITopLevelExecutable caller, ITopLevelExecutable callee, uint modelIdentifier, out int? cloneNumberOut)
    {
      // The caller's runtime name is parsed back into its DFIR root name, then rebuilt with the
      // given model identifier as its ContentId; the flattened result is the key used to find the
      // stateful clone.
      ExtendedQualifiedName modifiedName = ExtendedQualifiedNameHelper.ParseDfirRootNameFromRuntimeString(caller.CompiledName);
      string uniqueIdString = new SourceModelIdCollection(ExtendedQualifiedName.CreateName(modifiedName.Name, caller.CompiledComponentName, modifiedName.ExtraInfo, (ContentId)modelIdentifier, null)).ConvertToFlattenedString();
      return GetStatefulFunctionClone(caller, callee, uniqueIdString, out cloneNumberOut);
    }

    public override void Uninitialize()
    {
      // VIs are unloaded while LVContext is still valid, because building their ids and
      // invalidation events uses it; the context is disposed last.
      UnloadAllVIs();
      NativeRuntimeExecutionTarget.ExecutableCreatedEventHandler -= OnExecutableCreatedEventHandler;
      NativeRuntimeExecutionTarget.Uninitialize();

      // A context that is already null is left alone, so calling Uninitialize a second time does
      // not dispose it again.
      if (!LVContext.IsNull())
      {
        DisposeLVContext();
        // Reset to the null context after disposal so later reads of LVContext never see a
        // disposed context.
        LVContext = NativeLVContext.NullContext;
      }
    }

    protected abstract void DisposeLVContext();

    #endregion
  }
}
