using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Transforms;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.NativeTarget.Compiler
{
	/// <summary>
	/// The target compiler for the Native Targets.
	/// </summary>
	public class NativeTargetCompiler : DelegatingTargetCompiler, IDisposable
	{
		/// <summary>
		/// The categories of errors that the target compiler can return.
		/// </summary>
		public const string NativeTargetErrorCategory = @"NativeTargetErrors";

		public const string Kind = "NationalInstruments.Target.NativeDesktop";

	    /// <summary>
	    /// Shared by every compiler instance and guarded by locking on itself, because compiles run
	    /// in parallel.
	    /// </summary>
	    private static readonly HashSet<string> _uniqueCompiles = new HashSet<string>();
	    /// <summary>
	    /// One checker serves both the compiler and the semantic analysis info, so both apply the
	    /// same syntax rules for this target kind.
	    /// </summary>
	    private static readonly NativeTargetSyntaxNodeChecker _checker = new NativeTargetSyntaxNodeChecker(new NativeSyntaxCheckRules(Kind));

        /// <summary>
        /// Built with no property node decompositions, so the info only answers target-wide
        /// questions here; node checking on the compiler itself goes through NativeHandlers
        /// instead.
        /// </summary>
        private static ISemanticAnalysisTargetInfo _semanticAnalysisInfo = GetISemanticAnalysisTargetInfo(Enumerable.Empty<Lazy<IPropertyNodeDecomposition>>());
        /// <summary>
        /// Must come after the counter index fields are declared, because RegisterCounters assigns
        /// them while the static fields are initialized.
        /// </summary>
        private static PlatformPerformanceCounter _counters = RegisterCounters();

        private static int _activeNativeCompileCounter;
        private static int _maxActiveNativeCompileCounter;
        private static int _totalNativeCompileCounter;
        private static int _totalNativeUniqueCompileCounter;

        private readonly Lazy<NITypeFlattener> _runtimeTypeFlattener;

		protected IEnumerable<NativeTargetCompileHandler> NativeHandlers { get; private set; }

		public override CodeId TargetCodeId
        {
            get
            {
                // A 64-bit host yields the JIT x64 code id, and any other process yields the x86
                // code id.
                return Environment.Is64BitProcess
                    ? CodeId.NativeTargetJitX64
                    : CodeId.NativeTargetLavaX86;
            }
        }

        /// <summary>
		/// Get the API version of the compiler.
		/// </summary>
        public uint GetVersion()
        {
            return NativeCompilerLibrary.Instance.CompilerApiVersion;
        }
		/// <summary>
		/// Initializes a new instance of the <see cref="NativeTargetCompiler"/> class.
		/// </summary>
		/// <param name="mocCompiler">The anymoc compiler.</param>
		/// <param name="scheduledActivityManager">The scheduled activity manager.</param>
		/// <param name="cache">The persistent cache.</param>
		/// <param name="targetQualifiedName">The target qualified name.</param>
		/// <param name="factories">The factories.</param>
        public NativeTargetCompiler(IAnyMocCompiler mocCompiler,
			IScheduledActivityManager scheduledActivityManager,
			IPersistentCache cache,
			QualifiedName targetQualifiedName,
			IEnumerable<ITargetCompileHandlerFactory> factories,
			IJsonTypeSerialization serializer)
			: base(mocCompiler, scheduledActivityManager, cache, targetQualifiedName, factories)
        {
            // Only the registered handlers that are native handlers take part in property node
            // checks.
            NativeHandlers = TargetCompileHandlers.OfType<NativeTargetCompileHandler>();

            // The flattener is built on first use, so a compiler that never serializes target
            // types never constructs one.
            _runtimeTypeFlattener = new Lazy<NITypeFlattener>(() =>
            {
                NITypeFlattener runtimeTypeFlattener = null;
                try {
                    runtimeTypeFlattener = new NITypeFlattener(serializer);
                } catch (TypeInitializationException) {
                    // If the type flattener cannot be initialized, TargetTypeSerializer returns null.
                }
                // Null here means callers of TargetTypeSerializer must handle a missing
                // serializer.
                return runtimeTypeFlattener;
            });
		}

		/// <summary>
		/// Provides the instance of ISemanticAnalysisTargetInfo for this target.
		/// </summary>
		/// <param name="propertyNodeDecompositions">Property node decompositions that are available.</param>
		/// <returns>The appropriate ISemanticAnalysisTargetInfo instance.</returns>
        public static ISemanticAnalysisTargetInfo GetISemanticAnalysisTargetInfo(IEnumerable<Lazy<IPropertyNodeDecomposition>> propertyNodeDecompositions)
        {
            return new NativeTargetSemanticAnalysisTargetInfo(propertyNodeDecompositions, _checker);
        }

		/// <summary>
		/// Gets the list of reserved attribute names in property nodes.
		/// </summary>
		public override IEnumerable<string> GetReservedPropertyNames()
        {
            return _semanticAnalysisInfo.GetReservedPropertyNames();
        }

		public override Task TargetCheckNodeAsync(Node targetDfirNode)
        {
            // A property node passes the instance type check when any native handler accepts it.
            _checker.TargetCheckNodeCore(targetDfirNode,
				this,
                new PropertyNodeInstanceTypeChecker(node => NativeHandlers.Any(c => c.PropertyNodeChecker(node))));

            return AsyncHelpers.CompletedTask;
        }

		/// <summary>
		/// Indicates whether recursion is supported on this target.
		/// </summary>
		public override bool IsRecursionSupported()
        {
            return _semanticAnalysisInfo.IsRecursionSupported();
        }

		public override bool SupportsErrorTerminalsOnPropertyNode => _semanticAnalysisInfo.SupportsErrorTerminalsOnPropertyNode;

		/// <summary>
		/// Indicates whether the compiler is capable of generating code
		/// that supports SDD debugging.
		/// </summary>
		public override bool SupportsDebugging => _semanticAnalysisInfo.SupportsDebugging;

		/// <summary>
		/// Returns the maximum size of the fixed size array
		/// that can be inferred from control and indicator terminals.
		/// </summary>
		public override int MaximumInferredFixedSizeArraySize => _semanticAnalysisInfo.MaximumInferredFixedSizeArraySize;

		/// <summary>
		/// Creates the BuildSpec which will be used to create a child dependency during compilation of the top level DFIR node.
		/// </summary>
		/// <param name="parentBuildSpec">The BuildSpec of the node being compiled.</param>
		/// <param name="childQualifiedName">The qualified name associated with the child BuildSpec.</param>
		/// <returns>BuildSpec to be used for the current child dependency.</returns>
        public override BuildSpec CreateChildBuildSpec(BuildSpec parentBuildSpec, ExtendedQualifiedName childQualifiedName)
        {
            // The child spec lists only its own qualified name as its content.
            return new BuildSpec(parentBuildSpec, childQualifiedName, new[] { childQualifiedName });
        }

		/// <summary>
		/// Creates the BuildSpec which will be used to compile the top level node.
		/// </summary>
		/// <param name="topLevelSourceModelName">Qualified name to associate with the top level buildspec.</param>
		/// <param name="symbolTable">Symbol Table for the top level BuildSpec.</param>
		/// <returns>The top level BuildSpec to use when compile the provided DFIR.</returns>
		public override BuildSpec CreateDefaultBuildSpec(ExtendedQualifiedName topLevelSourceModelName,
			IReadOnlySymbolTable symbolTable)
		{
			// Component names are needed later to resolve component paths, so names without one
			// are flagged here.
			Log.Assert(3543292973u, topLevelSourceModelName.ComponentName != null, "Component name must be set in ExtendedQualifiedNames passed to compiler");
			return new BuildSpec(topLevelSourceModelName, "ObjFile", symbolTable,
				this,
				topLevelSourceModelName);
		}

		public override string TargetKind => Kind;

	    #region Registration of perf counters

        private static PlatformPerformanceCounter RegisterCounters()
        {
            var counter = new PlatformPerformanceCounter("Native Target Compiler");
            // AddCounter returns an index; later updates address the counter by that index, not by
            // name.
            _activeNativeCompileCounter = counter.AddCounter("Active Compiles", "Number of active native compiles");
            _maxActiveNativeCompileCounter = counter.AddCounter("Max Active Compiles", "Maximum number of parallel native compiles");
            _totalNativeCompileCounter = counter.AddOverviewCounter("Total Compiles", "Total number of native compiles performed");
            // This counter holds the size of the unique set, so it is set to a value rather than
            // incremented.
            _totalNativeUniqueCompileCounter = counter.AddCounter("Total Unique Compiles", "Total number of native compiles performed");
            counter.Register();
            return counter;
        }

        /// <summary>
        /// Calls to this method are removed unless DEBUG is defined, so the unique count stays zero
        /// in release builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void NoteCompiledObject(SpecAndQName specAndQName)
        {
            lock (_uniqueCompiles)
            {
                var target = specAndQName.QualifiedName.ToString();
                // Repeated compiles of the same qualified name count once.
                if (!_uniqueCompiles.Contains(target))
                {
                    _uniqueCompiles.Add(target);
                    _counters.SetCounterValue(_totalNativeUniqueCompileCounter, _uniqueCompiles.Count);
                }
            }
        }
        #endregion // Registration of perf counters

        #region TargetCompiler
		protected override async Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(
            SpecAndQName specAndQName,
            DfirRoot targetDfir,
            CompileCancellationToken cancellationToken,
            ProgressToken progressToken,
            CompileThreadState compileThreadState)
        {
            // The active count drops when this using block ends, even if the compile throws or is
            // cancelled.
            using (var activeCompiles = _counters.CountLifetime(_activeNativeCompileCounter)) {
                LogBackEndCompileActivity(specAndQName, activeCompiles, targetDfir);
                return await base.BackEndCompileAsyncCore(specAndQName, targetDfir, cancellationToken,
                    progressToken, compileThreadState);
            }
        }

        private void LogBackEndCompileActivity(SpecAndQName specAndQName, CountedLifetime activeCompiles, DfirRoot targetDfir)
        {
            // Compiles of items marked to recompile on project load are left out of the totals and
            // the peak.
            if (!targetDfir.IsMarkedWillRecompileOnProjectLoad())
            {
                _counters.IncrementCounter(_totalNativeCompileCounter);
                // NewCount includes this compile, so the maximum reflects the highest parallel
                // count seen so far.
                _counters.UpdateMaxCounter(_maxActiveNativeCompileCounter, activeCompiles.NewCount);
            }

            NativeTargetCompilerEventSource.Log.NativeTargetCompile(specAndQName);
        }

        public override ITargetTypeSerializer TargetTypeSerializer
        {
            // Returns null when the flattener's type could not be initialized.
            get { return _runtimeTypeFlattener.Value; }
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Checking IsValueCreated first avoids constructing the flattener just to dispose
                // it.
                if (_runtimeTypeFlattener.IsValueCreated && _runtimeTypeFlattener.Value != null)
                {
                    _runtimeTypeFlattener.Value.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// Semantic analysis information for the native target.
        /// </summary>
        private sealed class NativeTargetSemanticAnalysisTargetInfo : ISemanticAnalysisTargetInfo
        {
            private readonly IEnumerable<Lazy<IPropertyNodeDecomposition>> _propertyNodeDecompositions;
            private readonly NativeTargetSyntaxNodeChecker _checker;

            public NativeTargetSemanticAnalysisTargetInfo(IEnumerable<Lazy<IPropertyNodeDecomposition>> propertyNodeDecompositions, NativeTargetSyntaxNodeChecker checker)
            {
                _propertyNodeDecompositions = propertyNodeDecompositions;
                _checker = checker;
            }

            /// <summary>
            /// The default type is returned unchanged; this target applies no numeric adaptation.
            /// </summary>
            public NIType GetDefaultNumericType(Terminal terminal, NIType defaultType)
            {
                return defaultType;
            }

            public string ConvertToValidCompiledName(string name)
            {
                return CompileHelper.ConvertToValidCompiledName(name);
            }

            public CopyCompareResult CompareTypesForCopy(NIType sourceType, NIType destinationType)
            {
                return CompareDataTypes.CompareTypesForCopy(sourceType, destinationType);
            }

            public bool SupportsErrorTerminalsOnPropertyNode => true;

            public IEnumerable<string> GetReservedPropertyNames()
            {
                return Enumerable.Empty<string>();
            }

            public Task TargetCheckNodeAsync(Node targetDfirNode)
            {
                _checker.TargetCheckNodeCore(targetDfirNode,
                    this,
                    new PropertyNodeInstanceTypeChecker(node => _propertyNodeDecompositions != null
                        && _propertyNodeDecompositions.Any(d => d.Value.CanDecomposeInstanceDataType(node.InstanceDataType))));

                return AsyncHelpers.CompletedTask;
            }

            public bool IsRecursionSupported()
            {
                return true;
            }

            public string TargetKind => Kind;

            public bool SupportsDebugging => true;

            /// <summary>
            /// A value of -1 is returned for the inferred fixed-size array limit.
            /// </summary>
            public int MaximumInferredFixedSizeArraySize => -1;

            public ITargetTypeSerializer TargetTypeSerializer => null;
        }
    }

	[ExportEnvoyServiceFactory(typeof(ITargetCompilerServices))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public sealed class NativeTargetCompilerServicesInitialization : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new NativeTargetCompilerServices();
        }
    }
}
