/*
 * Deploys built packages into a local native execution target by switching on each package's
 * runtime type. It loads VIs, classes, interactive and executable components, on-disk or cached
 * files, and self-deploying packages. Most paths first ask the base class whether the runtime name
 * is already recorded on the target. If it is, they reuse what is loaded; if not, they load it and
 * record the name. DLL whitelisting is pushed to the native library once, before any deploy.
 * Removing an executable, whether signalled by the target's event or requested through UnloadCore,
 * forgets the recorded item and runs any unload callback stored by a self-deploying package.
 */
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.LinxTargets;
using NationalInstruments.LVModel.Native.MocCoreTypes;
using NationalInstruments.MocCommon.Execution;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Compiler.Resources;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted;
using NationalInstruments.Restricted.NativeTarget;
using NationalInstruments.SourceModel.Expressions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget
{
  /// <summary>
  /// Deploy engine for Native targets
  /// </summary>
  public sealed class LocalNativeTargetDeployer : NativeTargetDeployer
  {
    private readonly LocalNativeExecutionTarget _executionTarget;
    /// <summary>
    /// Unload callbacks keyed by runtime name. Only the self-deploying path adds entries;
    /// HandleExecutableRemoved runs and removes one entry, and Dispose runs whatever remains.
    /// </summary>
    private readonly Dictionary<string, Action<NativeExecutionTarget>> _unloadPackageCallbacks;
    /// <summary>
    /// Guards the check-and-set of _dllWhiteListAdded so that concurrent deploys push the whitelist
    /// at most once between resets.
    /// </summary>
    private readonly object _lockObject = new object();
    /// <summary>
    /// Serializes the type-specific deploy paths, so two packages are never loaded into the
    /// execution target at the same time through this deployer.
    /// </summary>
    private readonly object _deployLock = new object();
    /// <summary>
    /// Set once the whitelist step has run, even when no whitelist service was found; only
    /// ResetWhitelistedDlls clears it.
    /// </summary>
    private bool _dllWhiteListAdded;
    private readonly ICompositionHost _host;

    /// <summary>
    /// Construct a <see cref="LocalNativeTargetDeployer" />
    /// </summary>
    /// <param name="host">composition host</param>
    /// <param name="executionTarget">execution target</param>
    /// <param name="getBuiltPackageDelegate">get built package delegate</param>
    /// <param name="getTargetDeployer">get target deployer delegate</param>
    public LocalNativeTargetDeployer(ICompositionHost host, LocalNativeExecutionTarget executionTarget, GetBuiltPackage getBuiltPackageDelegate, GetTargetDeployer getTargetDeployer)
      : base(getBuiltPackageDelegate, getTargetDeployer)
    {
      _host = host;
      _executionTarget = executionTarget;
      _unloadPackageCallbacks = new Dictionary<string, Action<NativeExecutionTarget>>();
      // Subscribed here so that executables the target drops on its own are also forgotten here;
      // Dispose unsubscribes.
      _executionTarget.ExecutableRemoved += OnExecutableRemoved;
    }

    /// <summary>
    /// Handle executable removed event
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">event arguments</param>
    private void OnExecutableRemoved(object sender, ExecutableRemovedEventArgs e)
    {
      HandleExecutableRemoved(e.Identity);
    }

    /// <summary>
    /// Reorder packages to deploy, put all the <see cref="NativeTypeBuiltPackage"/> first for deploy
    /// </summary>
    /// <param name="packages">package list</param>
    /// <returns>sorted package list</returns>
    public override IEnumerable<IBuiltPackage> ReorderPackagesToDeploy(ICollection<IBuiltPackage> packages)
    {
      // The key is false for type packages and true for all others, and false sorts first. For
      // example, [VI, Type, File, Type] becomes [Type, Type, VI, File]. OrderBy is stable, so each
      // group keeps its input order, and the sequence is evaluated lazily.
      return packages.OrderBy(builtPackage => !(builtPackage is NativeTypeBuiltPackage));
    }

    /// <summary>
    /// Reset the whitelisted dlls, should be called before the DLLManager is reset
    /// </summary>
    internal void ResetWhitelistedDlls()
    {
      // Clearing the flag makes the next AddWhitelistedDlls push the list again.
      NativeExecutionLibrary.Instance.ResetWhitelistedDlls();
      _dllWhiteListAdded = false;
    }

    /// <summary>
    /// Add the whitelisted dlls, should be called after the DLLManager is created
    /// </summary>
    internal void AddWhitelistedDlls()
    {
      lock (_lockObject)
      {
        if (!_dllWhiteListAdded)
        {
          // Only the first IWhitelistDllCalls service is used. With none, nothing is added but the
          // flag is still set, so the step is not retried until a reset.
          var allow = _host.GetSharedExportedValue<IApplicationFeatureSet>().QueryService<IWhitelistDllCalls>().FirstOrDefault();
          if (allow != null)
          {
            NativeExecutionLibrary.Instance.AddWhitelistedDlls(allow.AllowedDlls);
          }
          _dllWhiteListAdded = true;
        }
      }
    }

    /// <summary>
    /// Prepare to deploy a single package
    /// </summary>
    /// <param name="package">package</param>
    /// <param name="isTopLevel">is top level</param>
    /// <returns>task</returns>
    public override async Task PrepareToDeploySinglePackageAsync(IBuiltPackage package, bool isTopLevel)
    {
      // Only type packages need preparation; every other package type passes through this method
      // untouched, and it completes synchronously.
      if (package is NativeTypeBuiltPackage)
      {
        // When the deployer has no record of this type, any class with that runtime name is
        // unloaded from the target, so the later LoadClass starts without it.
        if (!IsPackageDeployed(package, package.RuntimeEntityIdentity.RuntimeName))
        {
          _executionTarget.Initialize();
          _executionTarget.UnloadClass(package.RuntimeEntityIdentity.RuntimeName);
        }
      }
    }

    /// <summary>
    /// Deploy the supplied package, representing a named extent of 'compiled' code (reference).
    /// </summary>
    /// <param name="package">A <see cref="NativeTypeBuiltPackage" /> or a <see cref="NativeVIBuiltPackage" /> to deploy.</param>
    /// <param name="isTopLevel">is top level being deployed</param>
    /// <returns>Task that get the deployed package after execution stops.</returns>
    public override async Task<IDeployedPackage> DeploySinglePackageAsync(IBuiltPackage package, bool isTopLevel)
    {
      // Runs before the type dispatch, so the whitelist is in place even for packages that end up
      // as empty deployments.
      AddWhitelistedDlls();

      // These packages need nothing loaded; they are returned outside the deploy lock with only
      // their identity.
      if (package is EmptyBuiltPackage || package is SharedLibraryBuiltPackage)
      {
        return new EmptyDeployedPackage(package.RuntimeEntityIdentity);
      }

      // The type tests run in order and the first match wins. A package that matches none leaves
      // the lock and reaches the ArgumentException below.
      lock (_deployLock)
      {
        if (package is NativeComponentBuiltPackage executableComponent)
        {
          return DeployExecutableComponent(executableComponent);
        }

        if (package is NativeInteractiveComponentBuiltPackage component)
        {
          return DeployComponent(component, isTopLevel);
        }

        // The VI, type, file and self-deploying paths initialize the target here, while both
        // component paths call Initialize inside their helpers.
        if (package is NativeVIBuiltPackage nativeVI)
        {
          _executionTarget.Initialize();
          return DeploySinglePackage(nativeVI, isTopLevel);
        }
        if (package is NativeTypeBuiltPackage nativeType)
        {
          _executionTarget.Initialize();
          return DeploySinglePackage(nativeType);
        }
        if (package is FileOnDiskBuiltPackage fileOnDisk)
        {
          _executionTarget.Initialize();
          return DeploySinglePackage(fileOnDisk);
        }
        if (package is FileInCacheBuiltPackage fileInCache)
        {
          _executionTarget.Initialize();
          return DeploySinglePackage(fileInCache);
        }
        if (package is SelfDeployingBuiltPackage selfDeploying)
        {
          _executionTarget.Initialize();
          return DeploySinglePackage(selfDeploying);
        }
      }

      throw new ArgumentException("Unsupported built package passed to a native deploy target.", "package");
    }

    private IDeployedPackage DeployExecutableComponent(NativeComponentBuiltPackage package)
    {
      // The token is the fixed value -1 cast to ExecutableComponentToken rather than one returned
      // by the target. There is no already-deployed check, so every call loads the component
      // again.
      var result = new NativeDeployedComponentPackage(package.RuntimeEntityIdentity, unchecked((ExecutableComponentToken)(-1L)));
      // The item is recorded before LoadApplicationComponent runs, not after it as in the other
      // paths.
      AddItemToTarget(package, package.RuntimeEntityIdentity.RuntimeName);
      _executionTarget.Initialize();
      _executionTarget.LoadApplicationComponent(GetBuiltAppPath(package), package.RuntimeEntityIdentity.EditorName, package.RuntimeEntityIdentity.RuntimeName);
      return result;
    }

    private string GetBuiltAppPath(NativeComponentBuiltPackage package)
    {
      // The first relative path is taken as the application file; First throws if the package
      // lists no files.
      return LongPath.Combine(package.AbsoluteDirectoryForComponent, package.RelativePathsForFiles.First());
    }

    private bool IsPackageDeployedCore(IBuiltPackage builtPackage, string runtimeName)
    {
      return IsItemPresentOnTarget(builtPackage, runtimeName);
    }

    private IDeployedPackage DeploySinglePackage(NativeVIBuiltPackage builtTopLevelVI, bool isTopLevel)
    {
      var frontPanel = builtTopLevelVI.FrontPanel;
      var dataItemNameToIndexMaps = builtTopLevelVI.DataItemNameToIndexMaps;

      VIReference deployedVi;
      // An already recorded VI is looked up by identity instead of loading its buffer a second
      // time.
      if (IsPackageDeployed(builtTopLevelVI, builtTopLevelVI.RuntimeEntityIdentity.RuntimeName))
      {
        deployedVi = _executionTarget.GetAlreadyLoadedVI(builtTopLevelVI.RuntimeEntityIdentity);
      }
      else
      {
        deployedVi = _executionTarget.LoadVIBuffer(builtTopLevelVI.BuiltVI, builtTopLevelVI.RuntimeEntityIdentity, true, dataItemNameToIndexMaps, builtTopLevelVI.DataItemStorageArray, frontPanel);
        AddItemToTarget(builtTopLevelVI, builtTopLevelVI.RuntimeEntityIdentity.RuntimeName);
      }

      var result = new NativeVIDeployedPackage(builtTopLevelVI.RuntimeEntityIdentity, deployedVi, frontPanel)
      {
        PanelInfo = new NativeRuntimePanelInfo(builtTopLevelVI.RuntimeEntityIdentity.RuntimeName, frontPanel, dataItemNameToIndexMaps, builtTopLevelVI.DataItemStorageArray),
      };
      // Only a top-level VI is checked for an error state after loading. The library's error
      // message becomes a DeployFailedException; for subVIs the package is returned whatever their
      // state.
      if (isTopLevel && NativeExecutionLibrary.Instance.GetExecutionState(result.DeployedVI) == ExecutionState.ExecutionError)
      {
        throw new DeployFailedException(NativeExecutionLibrary.Instance.GetErrorMessage(result.DeployedVI));
      }

      return result;
    }

    private bool IsPackageDeployed(IBuiltPackage package, string runtimeName)
    {
      return IsPackageDeployedCore(package, runtimeName);
    }

    private IDeployedPackage DeploySinglePackage(NativeTypeBuiltPackage builtType)
    {
      if (!IsPackageDeployed(builtType, builtType.RuntimeEntityIdentity.RuntimeName))
      {
        // The class is loaded from a native flattened buffer allocated from BuiltType, then
        // recorded on the target only after LoadClass returns.
        _executionTarget.LoadClass(ManagedFlattenedObjectBufferHelper.AllocateRuntimeNativeFlattenedObjectBuffer(builtType.BuiltType), builtType.RuntimeEntityIdentity);
        AddItemToTarget(builtType, builtType.RuntimeEntityIdentity.RuntimeName);
      }
      return new NativeTypeDeployedPackage(builtType.RuntimeEntityIdentity);
    }

    private IDeployedPackage DeploySinglePackage(FileOnDiskBuiltPackage builtFile)
    {
      var result = new SingleFileDeployedPackage(builtFile.RuntimeEntityIdentity, builtFile.TargetFilePath);

      // This overload also compares file timestamps, so a stale copy is treated as not deployed.
      if (IsPackageDeployed(builtFile))
      {
        return result;
      }

      if (LongPathFile.Exists(builtFile.SourceFilePath))
      {
        try
        {
          // Overwriting replaces a stale target. Any copy exception is wrapped with the identity
          // and both paths, and the original is kept as the inner exception.
          LongPathFile.Copy(builtFile.SourceFilePath, builtFile.TargetFilePath, true);
        }
        catch (Exception ex)
        {
          throw new DeployFailedException(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.UnableToCopyFileTemplate, builtFile.RuntimeEntityIdentity, builtFile.SourceFilePath, builtFile.TargetFilePath), ex);
        }
      }
      else
      {
        // A missing source fails only when the deployed check above did not already accept the
        // existing target.
        throw new DeployFailedException(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.MissingSourceFileTemplate, builtFile.SourceFilePath));
      }

      // The item is recorded only after a successful copy, so a failed copy is retried on the next
      // deploy.
      AddItemToTarget(builtFile, builtFile.RuntimeEntityIdentity.RuntimeName);
      return result;
    }

    private bool IsPackageDeployed(FileOnDiskBuiltPackage package)
    {
      // We need to check for two things—whether the target file exists on the path
      // and whether the source file is newer than the target file—because we still need to count
      // the target file as deployed even if the source file does not exist.
      if (!LongPathFile.Exists(package.TargetFilePath))
      {
        return false;
      }

      // Example: a source written at 10:05 with a target from 10:00 is not deployed and is copied
      // again. Equal timestamps count as current.
      if (LongPathFile.Exists(package.SourceFilePath)
        && LongPathFile.GetLastWriteTimeUtc(package.SourceFilePath) > LongPathFile.GetLastWriteTimeUtc(package.TargetFilePath))
      {
        return false;
      }

      // A present and current target file still counts as deployed only if this deployer recorded
      // it; otherwise it is copied over again.
      return IsPackageDeployedCore(package, package.RuntimeEntityIdentity.RuntimeName);
    }

    private IDeployedPackage DeploySinglePackage(FileInCacheBuiltPackage builtFile)
    {
      var result = new SingleFileDeployedPackage(builtFile.RuntimeEntityIdentity, builtFile.TargetFilePath);

      if (IsPackageDeployed(builtFile))
      {
        return result;
      }

      // Cached files skip the timestamp check; the target file only needs to exist and be
      // recorded.
      builtFile.WriteTargetFile();
      AddItemToTarget(builtFile, builtFile.RuntimeEntityIdentity.RuntimeName);
      return result;
    }

    private IDeployedPackage DeployComponent(NativeInteractiveComponentBuiltPackage package, bool isTopLevel)
    {
      NativeDeployedComponentPackage result = null;

      var identity = package.RuntimeEntityIdentity;
      // The target's component tokens are keyed by RuntimeName, as the deployed check below is.
      var runtimeName = identity.RuntimeName;

      _executionTarget.Initialize();
      if (!IsPackageDeployed(package, package.RuntimeEntityIdentity.RuntimeName))
      {
        var targetName = new QualifiedName(package.TargetIdentity);
        // All three member lists are converted with the same target name, so the target receives
        // encoded runtime strings, not editor names.
        var members = package.MemberNames.Select(editorName => ConvertToEncodedRuntimeName(editorName, targetName)).ToArray();
        var topLevelMembers = package.TopLevelMemberNames.Select(editorName => ConvertToEncodedRuntimeName(editorName, targetName)).ToArray();
        var exportedMembers = package.ExportedMemberNames.Select(editorName => ConvertToEncodedRuntimeName(editorName, targetName)).ToArray();

        var token = _executionTarget.LoadInteractiveComponent(runtimeName,
          targetName, package.ComponentName, package.ComponentDirectory, members, topLevelMembers, exportedMembers);

        result = new NativeDeployedComponentPackage(identity, token);
        AddItemToTarget(package, package.RuntimeEntityIdentity.RuntimeName);
      }
      else
      {
        // For an already loaded component the existing token is fetched, so callers get the token
        // the target already holds.
        var token = _executionTarget.GetAlreadyLoadedComponent(runtimeName);
        result = new NativeDeployedComponentPackage(identity, token);
      }

      return result;
    }

    private string ConvertToEncodedRuntimeName(ExtendedQualifiedName editorName, QualifiedName targetName)
    {
      // Maps the editor name into the target's runtime naming, then encodes that name as the
      // string the native loader expects.
      var runtimeName = ExtendedQualifiedNameHelper.EditorNameToRuntimeName(editorName, targetName);
      return ExtendedQualifiedNameHelper.DfirRootNameToRuntimeString(runtimeName);
    }

    private bool IsPackageDeployed(FileInCacheBuiltPackage package)
    {
      if (!LongPathFile.Exists(package.TargetFilePath))
      {
        return false;
      }
      return IsPackageDeployedCore(package, package.RuntimeEntityIdentity.RuntimeName);
    }

    private bool IsPackageDeployed(SelfDeployingBuiltPackage package)
    {
      return IsPackageDeployedCore(package, package.RuntimeEntityIdentity.RuntimeName);
    }

    private IDeployedPackage DeploySinglePackage(SelfDeployingBuiltPackage selfDeployingBuiltPackage)
    {
      var result = new SelfDeployedPackage(selfDeployingBuiltPackage.RuntimeEntityIdentity);
      var uniqueName = selfDeployingBuiltPackage.RuntimeEntityIdentity.RuntimeName;

      if (IsPackageDeployed(selfDeployingBuiltPackage, uniqueName))
      {
        return result;
      }
      // Deploy runs before the item is recorded and the callback stored, so a Deploy that throws
      // leaves neither behind.
      selfDeployingBuiltPackage.Deploy(_executionTarget);
      AddItemToTarget(selfDeployingBuiltPackage, selfDeployingBuiltPackage.RuntimeEntityIdentity.RuntimeName);
      // The indexer replaces any callback already stored for the same runtime name.
      _unloadPackageCallbacks[uniqueName] = selfDeployingBuiltPackage.Unload;

      return result;
    }

    /// <summary>
    /// Unload the built package associated with the unique name from the target.
    /// </summary>
    /// <param name="runtimeName">The runtime name of the built package to unload.</param>
    /// <param name="editorName">The editor name of the built package that have been unloaded.</param>
    protected override void UnloadCore(string runtimeName, string editorName)
    {
      // The base-class unload goes through the same path as the target's removal event; editorName
      // is not used.
      HandleExecutableRemoved(runtimeName);
    }

    /// <summary>
    /// Handle the removal of an executable runtimeName from the execution target.
    /// </summary>
    /// <param name="runtimeName">The programmatic identity of the executable being removed</param>
    private void HandleExecutableRemoved(string runtimeName)
    {
      RemoveItemFromTarget(runtimeName);
      Action<NativeExecutionTarget> callback;
      // The callback runs once and is then removed, so a second removal of the same name only
      // forgets the item.
      if (_unloadPackageCallbacks.TryGetValue(runtimeName, out callback))
      {
        callback(_executionTarget);
        _unloadPackageCallbacks.Remove(runtimeName);
      }
    }

    /// <summary>
    /// Call dispose for the target
    /// </summary>
    /// <param name="disposing">disposing</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ClearItemsOnTarget();
        // Every callback still stored runs against the target, so self-deployed packages are
        // unloaded even without a removal event.
        _unloadPackageCallbacks.ForEach(pair => pair.Value(_executionTarget));
        _unloadPackageCallbacks.Clear();
        // Detaching stops later removals on the target from reaching this disposed deployer.
        _executionTarget.ExecutableRemoved -= OnExecutableRemoved;
      }
    }
  }
}
