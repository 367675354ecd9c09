/*
 * Gives an in-process native desktop target its compiler, execution target and deployer, each
 * created lazily once SetupLazyFields runs during attach. The execution target gets delegates back
 * into this class for the project path, component paths, the automatic error handling setting and
 * opening VI references. Opening a VI reference resolves the component and VI under a model read
 * lock, checks that the VI may be reached, and then compiles and deploys its hierarchy
 * synchronously. The project path is cached and refreshed through the project observer. OnDetach
 * removes the observer and then releases the deployer, the execution target and the compiler in
 * that order.
 */
using System;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using MgErrNIA = NationalInstruments.NativeTarget.Runtime.MgErr;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.ComponentEditor.SourceModel;
using NationalInstruments.MocCommon.Execution;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// TargetCompilerServices for the Generic Native target.
    /// </summary>
    [TargetModel(
        TargetModelName, typeof(NativeTargetCompilerServices), 0, typeof(ITargetCompilerServices))]
    public class NativeTargetCompilerServices : TargetServices, IModelObserver
    {
        /// <summary>
        /// Name of the Target as displayed in the UI.
        /// </summary>
        public static readonly String TargetDisplayName = NationalInstruments.NativeTarget.Compiler.Resources.LocalizedStrings.NativeTargetCompilerServices_TargetDisplayName;

        /// <summary>
        /// Built on first use of Compiler, with the project's persistent cache and the target name
        /// captured when the fields were set up.
        /// </summary>
        private Lazy<NativeTargetCompiler> _compiler;

        /// <summary>
        /// Its factory casts ExecutionTarget, so creating the deployer also creates the execution
        /// target.
        /// </summary>
        private Lazy<LocalNativeTargetDeployer> _deployTarget;

        private Lazy<LocalNativeExecutionTarget> _executionTarget;
        
        private const string VIModelDefinitionType = "NationalInstruments.LabVIEW.VI.Modeling.VirtualInstrument";
		
        public const string TargetModelName = "InProcessNativeDesktopTarget";

        /// <summary>
        /// Any identity that is not a SpecAndQName makes the cast throw InvalidCastException.
        /// </summary>
        private IBuiltPackage GetBuiltPackage(IRuntimeEntityIdentity name)
	    {
            return (IBuiltPackage)_compiler.Value.GetBuiltPackage((SpecAndQName)name);
        }

	    /// <summary>
	    /// On success returns NoErr with viReference set to the deployed VI; otherwise returns an
	    /// error code and viReference stays VIReference.Default.
	    /// </summary>
	    private MgErrNIA DeployFromSourceForOpenVIReference(string viName, string componentName,
            bool isComponentRefThisComponentRef, bool restrictToVISourceMoc, out VIReference viReference)
	    {
            viReference = VIReference.Default;

            var errorCode = MgErrNIA.NoErr;

            Envoy viEnvoy = null;

            // Only this precondition throws; lookup and deployment failures come back as error
            // codes.
            if (AssociatedEnvoy == null || !AssociatedEnvoy.Rooted) {
                throw new ProjectUnavailableException("Either project is null or the project is closing");
            }
            // Only the component and VI lookup runs under the read lock; compiling and deploying
            // run after the lock is released.
            using (AssociatedEnvoy.AcquireModelReadLock()) {
                var componentScopeService = AssociatedEnvoy.GetTargetScopeService();
                var defaultScopeService = componentScopeService?.GetDefaultBuildSpecScope();
                // Names other than the default component are converted to their in-edit form
                // before they are resolved.
                string targetComponentName = AssociatedEnvoy.IsDefaultComponent(componentName) ? componentName : AssociatedEnvoy.ConstructInEditComponentName(componentName);
                // A missing scope service or default build spec scope leaves component null, which
                // reports TargetCompilerServicesCouldNotFindComponent.
                var component = (defaultScopeService != null) ? GetComponent(targetComponentName, defaultScopeService) : null;
                if (component != null)
                {
                    errorCode = GetVIFromComponent(viName, component, isComponentRefThisComponentRef, restrictToVISourceMoc, out viEnvoy);
                }
                else
                {
                    errorCode = MgErrNIA.TargetCompilerServicesCouldNotFindComponent;
                }
            }

            // viEnvoy is set only when the lookup returned NoErr, so deployment never runs with a
            // null VI.
            if (errorCode == MgErrNIA.NoErr)
            {
                errorCode = DeployFromSourceForOpenVIReference(viEnvoy, out viReference);
            }

            return errorCode;
	    }

        private Envoy GetComponent(string componentName, ITargetScopeService scopeService)
        {
            // Returns the first local match, or null when the name does not resolve.
            return scopeService.TargetScope.LocalResolve(new QualifiedName(componentName)).FirstOrDefault();
        }

        private MgErrNIA GetVIFromComponent(string viName, Envoy componentEnvoy, bool isComponentRefThisComponentRef, bool restrictToVISourceMoc, out Envoy targetVI)
	    {
            targetVI = null;
            var returnCode = MgErrNIA.NoErr;
            // Each segment of viName separated by QualifiedName.Separator becomes one element of
            // the path.
            var viPath = new QualifiedName(viName.Split(QualifiedName.Separator));

	        // The VI is looked up in the component's parent scope, and only a match whose
	        // component name equals the component's own counts, so a VI with the same path in
	        // another component is ignored.
	        targetVI = componentEnvoy.ParentScope.LocalResolve(viPath).FirstOrDefault(t => t.GetComponentName() == componentEnvoy.GetComponentName());
            // Three failures share one code: no VI found, a non-VI model definition when
            // restrictToVISourceMoc is set, or a VI the component does not make accessible.
            if (targetVI == null || (restrictToVISourceMoc && targetVI.ModelDefinitionType != VIModelDefinitionType) || !IsTargetVIAccessibleFromComponent(targetVI, componentEnvoy, isComponentRefThisComponentRef))
            {
                returnCode = MgErrNIA.TargetCompilerServicesCouldNotDeployVieComponentRef;
            }
            return returnCode;
        }

        private bool IsTargetVIAccessibleFromComponent(Envoy targetVI, Envoy component, bool isComponentRefThisComponentRef)
        {
            // A reference to the component itself reaches every member; otherwise the VI has to be
            // exported by the component.
            return isComponentRefThisComponentRef || component.IsMemberExportedByComponent(targetVI);
        }

        private MgErrNIA DeployFromSourceForOpenVIReference(Envoy targetVI, out VIReference viReference)
        {
            viReference = VIReference.Default;
            var mgError = MgErrNIA.NoErr;
            // Only the concrete ExecutionService counts, so any other implementation gives the
            // execution-service-not-found error.
            var executionService = targetVI.QueryService<IExecutionService>().FirstOrDefault() as ExecutionService;
            if (executionService != null)
            {
                // Blocks until the whole hierarchy is compiled and deployed; a result that is not
                // a NativeVIDeployedPackage is treated as a compile failure.
                var nativePackage = executionService.CompileAndDeployHierarchySynchronous() as NativeVIDeployedPackage;

                if (nativePackage != null)
                {
                    viReference = nativePackage.DeployedVI;
                }
                else
                {
                    mgError = MgErrNIA.TargetCompilerServicesCouldNotCompileVoiComponentRef;
                }
            }
            else
            {
                mgError = MgErrNIA.TargetCompilerServicesCouldNotFindExecutionServiceForVoiComponentRef;
            }

            return mgError;
        }

        /// <summary>
		/// Receives notification that the target name changed from the previous target name.
		/// </summary>
		/// <param name="newTargetName">The new target name.</param>
        protected override void TargetNameChanged(QualifiedName newTargetName)
		{
            // Loaded VIs are unloaded before the new name is set; this also creates the execution
            // target if it did not exist yet.
            _executionTarget.Value.UnloadAllVIs();
			_executionTarget.Value.TargetName = newTargetName;
		}

		private string ProjectPath { get; set; }

        internal void UpdateProjectPath()
        {
            using (AssociatedEnvoy.Project.AcquireModelReadLock())
            {
                var path = AssociatedEnvoy.Project.RootDirectoryPath;
                // An empty root directory is stored as null, so readers of ProjectPath have a
                // single no-path value.
                if (string.IsNullOrEmpty(path))
                {
                    path = null;
                }
                ProjectPath = path;
            }
        }

	    private string GetProjectPath()
	    {
	        return ProjectPath;
	    }

	    /// <summary>
	    /// For the default component this returns the cached project path; for any other component
	    /// it returns the folder that holds the component's file.
	    /// </summary>
	    private string GetComponentPath(ExtendedQualifiedName itemExtendedQualifiedName)
	    {
	        string componentName = itemExtendedQualifiedName.ComponentName;
	        var defaultComponentQualifiedName = DefaultComponentHelpers.DefaultComponentName;
	        if (componentName.Equals(defaultComponentQualifiedName.Last))
	        {
	            // Special handling is still necessary with this componentName check as it 
                // appears to be possible for the componentName effectively accessed through
                // this extended qualifier to not be resolved to the actual Component in the model.
	            return ProjectPath;
	        }

            // Resolves the item's name in the target scope and uses the owning component
            // definition of the first match.
            var componentEnvoy = AssociatedEnvoy.GetTargetScopeService().TargetScope.Resolve(itemExtendedQualifiedName.Name).FirstOrDefault().GetOwningComponentDefinitionEnvoy();

            if (componentEnvoy == null)
            {
                throw new InvalidOperationException("Could not find the component envoy.");
            }

		    string componentPath = componentEnvoy.GetFilePath();
            // An empty file path is returned unchanged; only a non-empty one is reduced to its
            // directory.
            if (!componentPath.IsEmpty())
            {
                componentPath = LongPath.GetDirectoryName(componentPath);
            }

		    return componentPath;
		}

        private void SetupLazyFields()
        {
            // Any lazy field that is already assigned means setup already ran, and running it
            // again throws.
            if (_deployTarget != null || _executionTarget != null || _compiler != null)
            {
                throw new InvalidOperationException("calling SetupLazyFields twice!");
            }

            // The name is captured once; later renames reach only the execution target, through
            // TargetNameChanged.
            var targetName = GetTargetQualifiedName();
            _compiler = new Lazy<NativeTargetCompiler>(() => new NativeTargetCompiler(Host.GetSharedExportedValue<IAnyMocCompiler>(),
                                Host.GetSharedExportedValue<IScheduledActivityManager>(),
                                AssociatedEnvoy.Project.GetPersistentCache(),
                                targetName,
                                this.SpecializedTargetCompilerFactories,
                                Host.GetSharedExportedValue<IJsonTypeSerialization>()));

            // The path is cached before the observer is registered, so later storage changes
            // refresh it through ModelPropertyChanged.
            UpdateProjectPath();
            AssociatedEnvoy.Project.AddObserver(this);
            // The project GUID is read once here and passed to the execution target as a string.
            var projectGuid = AssociatedEnvoy.Project.Guid.ToString();

            // Passing method delegates lets the execution target read the current path and setting
            // each time instead of copies taken at setup.
            _executionTarget = new Lazy<LocalNativeExecutionTarget>(() => new LocalNativeExecutionTarget(targetName, 
                        Host, 
                        projectGuid, 
                        DeployFromSourceForOpenVIReference, 
                        Host.GetSharedExportedValue<IJsonTypeSerialization>(),
						GetProjectPath, // getProjectPath
						GetComponentPath, // getComponentPath
						GetAutomaticErrorHandlingUserSetting, // getAutomaticErrorHandlingUserSetting
						IsAssociatedWithByReferenceRoot));
			// The deployer wraps the execution target and a delegate that looks up built packages
			// through the compiler.
			_deployTarget = new Lazy<LocalNativeTargetDeployer>(() => new LocalNativeTargetDeployer(Host, 
			    (LocalNativeExecutionTarget)ExecutionTarget,
				new GetBuiltPackage(GetBuiltPackage),
				GetTargetDeployer));
        }

        private bool GetAutomaticErrorHandlingUserSetting()
        {
            return AssociatedEnvoy.Project.IsAutomaticErrorHandlingEnabled();
        }

        /// <summary>
		/// Called after the <see cref="NationalInstruments.SourceModel.Envoys.EnvoyService.AssociatedEnvoy"/> is set.
		/// </summary>
		/// <param name="associatedEnvoy">The envoy with which this service is associated.</param>
		protected override void OnAttached(Envoy associatedEnvoy)
		{
			base.OnAttached(associatedEnvoy);
            SetupLazyFields();
		}

        /// <summary>
        /// Called when an envoy is detached from this service.
		/// </summary>
		/// <param name="associatedEnvoy">The envoy from which to detach this service.</param>
        protected override void OnDetach(Envoy associatedEnvoy)
        {
            // The observer is removed first, so project changes no longer reach this service while
            // it tears down.
            AssociatedEnvoy.Project.RemoveObserver(this);

            // The deployer is released before the execution target it was built around is
            // uninitialized.
            if (_deployTarget != null && _deployTarget.IsValueCreated)
            {
                _deployTarget.Value.Dispose();
            }

            if (_executionTarget.IsValueCreated)
            {
                _executionTarget.Value.Uninitialize();
            }

            if (_compiler.IsValueCreated)
            {
                _compiler.Value.Dispose();
            }

            base.OnDetach(associatedEnvoy);
        }

		/// <summary>
		/// Gets the target compiler associated with this service.
		/// </summary>
        public override TargetCompiler Compiler => _compiler.Value;

	    /// <summary>
		/// Gets the target deployer associated with this service
		/// </summary>
        public override TargetDeployer DeployTarget
        {
            get
            {
                // This property reports a clear error before attach, while Compiler and
                // ExecutionTarget would hit a null Lazy field there.
                if (_deployTarget == null)
                {
                    throw new InvalidOperationException("Calling DeployTarget before Attach!");
                }
                return _deployTarget.Value;
            }
        }

        /// <summary>
        /// Gets the execution target associated with this service.
        /// </summary>
        public override IExecutionTarget ExecutionTarget => _executionTarget.Value;

        void IModelObserver.ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

            // Only changes to the storage path or storage manager can change the root directory,
            // so only they refresh the cached path.
            if (propertyName == nameof(Project.StoragePath) ||
                propertyName == nameof(Project.StorageManager))
            {
                UpdateProjectPath();
            }
        }

        /// <summary>
        /// Like the other observer members below, this forwards to the TargetServices handler of
        /// the same name.
        /// </summary>
        void IModelObserver.ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
			base.ComponentAdded(owner, newComponent, insertedAtIndex, transactionItem);
		}

		void IModelObserver.ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
		{
			base.ComponentRemoved(owner, oldComponent, transactionItem);
		}

	    bool IModelObserver.ModelDetached(Element modelElement)
	    {
	        return base.ModelDetached(modelElement);
	    }
	}
}
