using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Plugin;
using NationalInstruments.Dfir.Transforms;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.LabVIEW.Compiler.Interfaces;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.NativeTarget.Compiler.Transforms;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.NativeTarget.Compiler.Transforms;
using NationalInstruments.SourceModel;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// The back-end compiler for the native VI target.
    /// </summary>
    public class NativeVICompileHandler : NativeTargetCompileHandler
    {
        internal const int MaxRecompiles = 3;
        private const string TopLevelNativeTargetTransformCategory = "TopLevelNativeTargetCompiler";

        /// <summary>
        /// Gets or sets type serializer for dataItem storage and wrapping.
        /// </summary>
        public IJsonTypeSerialization TypeSerializer { get; set; }

        /// <summary>
        /// Gets or sets the template repository
        /// </summary>
        public ITemplateRepository TemplateRepository { get; private set; }

        private INumericProfiler NumericProfiler { get; set; }

        /// <summary>
        /// A set of decomposers that cannot be imported through MEF.
        /// </summary>
        public PropertyNodeDecompositionManager PropertyNodeDecompositionManager { get; set; }

        /// <summary>
        /// A set of preamble dfir transforms that cannot be imported through MEF.
        /// </summary>
        public NativeMethodCallPreambleDfirTransformManager MethodCallPreambleDfirTransformManager { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeVICompileHandler"/> class.
        /// </summary>
        /// <param name="parent">The parent NativeTargetCompiler.</param>
        /// <param name="scheduledActivityManager">The scheduled activity manager.</param>
        /// <param name="typeSerializer">The type serializer.</param>
        /// <param name="propertyNodeDecompositionManager">The property Node Decomposition Manager.</param>
        /// <param name="templateRepository">The template repository.</param>
        /// <param name="numericProfiler">The profile numerics.</param>
        /// <param name="methodCallPreambleDfirTransformManager">The Method Call Preamble Dfir Transform Manager.</param>
        public NativeVICompileHandler(NativeTargetCompiler parent,
            IScheduledActivityManager scheduledActivityManager,
            IJsonTypeSerialization typeSerializer,
            PropertyNodeDecompositionManager propertyNodeDecompositionManager,
            ITemplateRepository templateRepository,
            INumericProfiler numericProfiler,
            NativeMethodCallPreambleDfirTransformManager methodCallPreambleDfirTransformManager)
            : base(parent, scheduledActivityManager)
        {
            TemplateRepository = templateRepository;
            TypeSerializer = typeSerializer;
            PropertyNodeDecompositionManager = propertyNodeDecompositionManager;
            NumericProfiler = numericProfiler;
            MethodCallPreambleDfirTransformManager = methodCallPreambleDfirTransformManager;
        }

        /// <inheritdoc/>
        public override PropertyNodeInstanceTypeChecker PropertyNodeChecker => PropertyNodeCheckerInDecomposer;

        /// <summary>
        /// A property node counts as valid when some decomposer accepts its instance type, and the
        /// first match wins. Decomposers that also propagate types get to check the node as a side
        /// effect.
        /// </summary>
        private bool PropertyNodeCheckerInDecomposer(PropertyNode node)
        {
            var decomposer =
                PropertyNodeDecompositionManager.Decomposers
                    .FirstOrDefault(d => d.CanDecomposeInstanceDataType(node.InstanceDataType));
            if (decomposer == null)
            {
                return false;
            }
            var newDecomposer = decomposer as IPropertyNodeTypePropagation;
            if (newDecomposer != null)
            {
                newDecomposer.CheckPropertyNode(node);
            }
            return true;
        }

        /// <inheritdoc/>
        public override bool CanHandleThis(DfirRootRuntimeType runtimeType)
        {
            return runtimeType == DfirRootRuntimeType.FunctionType;
        }

        /// <inheritdoc/>
        public override bool IsDefaultBuildSpecEager() => true;

        /// <summary>
        /// Reuse is allowed only when the old signature exists, has the same number of parameters,
        /// and every parameter type is equal in position order. For example, (int, string) against
        /// (int, string) can be reused, but (int, string) against (string, int) cannot.
        /// </summary>
        private bool CanReuseConnectorPaneAndParameterSettings(
            NativeCompileSignature previousNativeCompileSignature,
            IEnumerable<CompileSignatureParameter> currentParameters)
        {
            // This is more restrictive than it needs to be - there may be footprints
            // of previous connector pane and parameter settings in the dfir that are
            // not currently used. This condition won't allow us to reuse compile signature
            // info in those cases, based on the assumption that they won't occur outside
            // of testing scenarios.
            if (previousNativeCompileSignature == null)
            {
                return false;
            }
            var oldParameters = previousNativeCompileSignature.Parameters;
            // Count is taken on both sequences before Zip. Zip stops at the shorter one, so
            // without this check a prefix match would count as a match.
            if (oldParameters.Count() != currentParameters.Count())
            {
                return false;
            }
            foreach (var pair in oldParameters.Zip(currentParameters))
            {
                var oldParameter = pair.Key;
                var oldDataType = oldParameter.ParameterType;
                var currentDataType = pair.Value.ParameterType;
                if (!oldDataType.Equals(currentDataType))
                {
                    return false;
                }
            }
            return true;
        }

        /// <inheritdoc/>
        public override CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature)
        {
            ExtendedQualifiedName name = targetDfir.Name;
            IEnumerable<string> fieldNamesInOrder;
            IEnumerable<CompileSignatureParameter> parameters = GenerateParameters(targetDfir, out fieldNamesInOrder, true);
            var reentrancy = targetDfir.Reentrancy;
            const bool isYielding = false;
            const bool isFunctional = false;
            const ThreadAffinity threadAffinity = ThreadAffinity.NormalExecutionSystem;
            var isAlwaysInlined = targetDfir.InlineIntoCaller;
            const bool mayWantToInline = false;
            const ExecutionPriority executionPriority = ExecutionPriority.Normal;
            const CallingConvention targetDfirCallingConvention = CallingConvention.StdCall;

            // We want to predict the best thing, because it's used for caching DFIR for
            // multi-VI compiles and serializing precompiled VIs. If our prediction guess
            // is wrong, we'll just fall through and do the actual full build.
            var previousNativeCompileSignature = previousSignature as NativeCompileSignature;
            // Include any previously gathered mappings.
            var priorMapping = (previousNativeCompileSignature?.SignatureClassRuntimeNameMapping as ClassRuntimeNameMapping)
                ?? ClassRuntimeNameMapping.Empty;

            // The mapping starts from the previous signature's mapping, or from an empty one when
            // there is no usable previous signature, so names gathered before are kept.
            ClassRuntimeNameMapping compiledClassRuntimeNameMapping = NativeCompileSignature.FillClassRuntimeNameMapping(targetDfir, priorMapping, this.Compiler.Cache);

            if (CanReuseConnectorPaneAndParameterSettings(previousNativeCompileSignature, parameters))
            {
                // Reuse the connector pane settings and parameter settings, since they don't appear to
                // have changed. This saves a substantial amount of compile time.
                var connectorPaneSettings = previousNativeCompileSignature.ConnectorPaneSettings;
                return new NativeCompileSignature(name,
                    parameters,
                    reentrancy,
                    isYielding,
                    isFunctional,
                    threadAffinity,
                    isAlwaysInlined,
                    mayWantToInline,
                    executionPriority,
                    targetDfirCallingConvention,
                    connectorPaneSettings,
                    previousNativeCompileSignature.GetParameterSettings(),
                    fieldNamesInOrder,
                    previousNativeCompileSignature.ConnectorPaneChecksum,
                    compiledClassRuntimeNameMapping);
            }
            else
            {
                // The connector pane signature styles are semantically identical to the following
                // ConnectorPaneSettings signature, and we need to not turn them into the null
                // value (because that would make the compiler wait for the bits to be filled in),
                // we make a partially-faked out value here.
                return new NativeCompileSignature(name,
                    parameters,
                    reentrancy,
                    isYielding,
                    isFunctional,
                    threadAffinity,
                    isAlwaysInlined,
                    mayWantToInline,
                    executionPriority,
                    targetDfirCallingConvention,
                    new ConnectorPaneSettings(0x200),
                    null,
                    fieldNamesInOrder,
                    0,
                    compiledClassRuntimeNameMapping);
            }
        }

        /// <inheritdoc/>
        public override async Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(SpecAndQName specAndQName, DfirRoot targetDfir, CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            Log.Assert(2450955959u, CanHandleThis(targetDfir.RuntimeType), "Should not have been called for this build spec");

            uint newConnectorPaneFlags = 0;
            uint[] newParameterFlags = null;
            var newChecksum = 0;
            // Reset the error category each turn of the crank to avoid accumulating the errors between
            // eager builds when using the same prototype.
            DfirMessageHelper.MarkErrorCategoryChanged(targetDfir, TopLevelNativeTargetTransformCategory);
            var errorWhileApplyingTransforms = false;
            try
            {
                await ApplyDfirTransformsAsync(specAndQName, targetDfir, cancellationToken, progressToken);
            }
            catch (TargetCompileAbortedDueToErrorException)
            {
                errorWhileApplyingTransforms = true;
            }
            catch (ObsoleteCompileSignatureException)
            {
                return CreateErrorEntryForRestart();
            }
            if (errorWhileApplyingTransforms)
            {
                return new Tuple<CompileCacheEntry, CompileSignature>(await ReflectErrorsAndCreateErrorCacheEntry(targetDfir, cancellationToken, progressToken, compileThreadState), null);
            }

            var compileSignatures = new Dictionary<ExtendedQualifiedName, CompileSignature>();
            ManagedFlattenedObjectBuffer builtVI = null;
            Exception compileException = null;

            // The mapping is built from the dependencies before serializing, and the same typeInfo
            // is used both by the serializer and by the runtime-name check below. That way the
            // JSON and the declaring class name agree on runtime names.
            var precomputedMapping = await CreateClassRuntimeNameMappingFromDependenciesAsync(targetDfir, cancellationToken, progressToken, compileThreadState);

            // Explicitly dispose serializer after compilation completes, this cleans up the
            // JsonString buffer used by the compiler, rather that leaving it around pinned in the
            // GC heap on the unmanaged stack.
            var typeInfo = new NativeSourceBasedTypeInfo(targetDfir.SignatureDependencies, Compiler.Cache, precomputedMapping);
            // The serializer lives until after the native compile because Compile reads
            // serializer.JsonString and serializer.MarshalValue. Disposing it earlier would take
            // the JSON away from the compiler while it is still reading it.
            using (var serializer = new JSONSerializer(TypeSerializer, specAndQName.BuildSpec.TargetName))
            {
                try
                {
                    await GetAllConnectorPanesAndSerializeDfirAsync(targetDfir, cancellationToken, progressToken, compileThreadState, compileSignatures, serializer, typeInfo);
                }
                catch (ObsoleteCompileSignatureException)
                {
                    return CreateErrorEntryForRestart();
                }
                catch (FailedToGetRuntimeNameException ex)
                {
                    // Explicitly add a diagram error for the missing runtime name.
                    DfirMessageHelper.SetDfirMessage(targetDfir, new DfirMessage(MessageSeverity.Error, TopLevelNativeTargetTransformCategory,
                        NativeTargetCompilerErrorMessage.MissingRuntimeName,
                        Resources.NativeTargetCategoryAttributeTitles.MissingType, ex.MissingTypeName));

                    return new Tuple<CompileCacheEntry, CompileSignature>(
                        await ReflectErrorsAndCreateErrorCacheEntry(targetDfir, cancellationToken, progressToken, compileThreadState), null);
                }

                // This stays null for routines whose declaring type is not a user-defined class,
                // and that null is passed to the native compiler as it is.
                string declaringClassRuntimeName = null;
                var declaringType = DeclaringTypeHelper.GetDeclaringType(targetDfir);
                if (declaringType.IsUserDefinedClass())
                {
                    declaringClassRuntimeName = typeInfo.GetRuntimeName(declaringType);

                    // Verify the signature matches and reject if it doesn't. This can happen because the
                    // CLR class ref signature doesn't capture interface information, subtyping, etc.
                    if (!IsMemberRuntimeNameConsistentWithDeclaringClassRuntimeName(
                        specAndQName.RuntimeName,
                        declaringClassRuntimeName))
                    {
                        throw new ObsoleteCompileSignatureException();
                    }
                }

                // This runs on the native compiler's own thread through InvokeAsync. It must not
                // throw, so any exception that ShouldExceptionBeCaught accepts is kept in
                // compileException and rethrown on the caller's side once the critical section has
                // been released.
                Action compileProc = (() =>
                {
                    try
                    {
                        // If cancellation arrives after the lambda is queued, it returns before
                        // compiling. builtVI stays null and the flags stay 0, and the
                        // ThrowIfCanceled after the critical section stops those values from being
                        // packaged.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        NativeCompilerLibrary.Instance.Compile(
                            CodeId,
                            serializer.JsonString,
                            serializer.MarshalValue,
                            targetDfir.Reentrancy,
                            declaringClassRuntimeName,
                            out builtVI,
                            out newConnectorPaneFlags,
                            out newChecksum,
                            out newParameterFlags);
                    }
                    catch (Exception ex)
                        when (ExceptionHelper.ShouldExceptionBeCaught(ex))
                    {
                        compileException = ex;
                    }
                    return;
                });
                // Checked before taking the native critical section, and again once inside it, so
                // a build cancelled while it waited in the queue never reaches the native
                // compiler.
                cancellationToken.ThrowIfCanceled();
                // Every native compile in the process goes through this one static critical
                // section. Compile calls from different handlers and different routines therefore
                // run one at a time, even though the code around them is async.
                using (await _nativeThreadCriticalSection.WaitForTurnAsync())
                {
                    try
                    {
                        CompilerEventSource.Log.CriticalSectionStart(_nativeThreadCriticalSection.UniqueIdentifier, specAndQName, nameof(BackEndCompileAsyncCore));
                        cancellationToken.ThrowIfCanceled();
                        await NativeCompilerLibrary.Instance.InvokeAsync(compileProc);
                    }
                    finally
                    {
                        CompilerEventSource.Log.CriticalSectionStop(_nativeThreadCriticalSection.UniqueIdentifier, specAndQName);
                    }
                }

                // Checked before compileException, so a cancelled build shows up as a cancellation
                // and never as a compiler error.
                cancellationToken.ThrowIfCanceled();
                if (compileException != null)
                {
                    throw new CompileException("Compiler returned an error.", compileException);
                }
            }

            // typeInfo.ClassRuntimeNameMapping is passed on, not precomputedMapping, so any names
            // typeInfo resolved during serialization end up in the returned signature.
            return await CreateSuccessfulCompileCacheEntryAsync(specAndQName, targetDfir, cancellationToken, progressToken, compileThreadState, newConnectorPaneFlags, newParameterFlags, newChecksum, compileSignatures, builtVI, typeInfo.ClassRuntimeNameMapping);
        }

        /// <summary>
        /// Only the first segment of the member's parsed name is compared with the whole parsed
        /// class name. For example, a member named A.B.m matches a class named A.B only if the
        /// member's BeginningSegment parses to that same class name.
        /// </summary>
        private static bool IsMemberRuntimeNameConsistentWithDeclaringClassRuntimeName(
            string memberRuntimeName,
            string declaringClassRuntimeName)
        {
            // Parse names.
            var parsedClassRuntimeName = ExtendedQualifiedNameHelper.ParseSimpleFullyQualifiedNameWithExtraNameInfo(declaringClassRuntimeName);
            var parsedMemberRuntimeName = ExtendedQualifiedNameHelper.ParseSimpleFullyQualifiedNameWithExtraNameInfo(memberRuntimeName);
            // Compare the declaring class name of the method with the parent name of the class from the connector
            // pane. These names should match, but it is possible that this isn't actually the case. While the
            // signatures of members of an existing .NET class won't be modified as a result of LabVIEW diagram
            // changes, it's possible that things like interface declarations will be added/removed.
            return parsedMemberRuntimeName.Name.BeginningSegment == parsedClassRuntimeName.Name;
        }

        private async Task<Tuple<CompileCacheEntry, CompileSignature>> CreateSuccessfulCompileCacheEntryAsync(SpecAndQName specAndQName, DfirRoot targetDfir, CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState, uint newConnectorPaneFlags, uint[] newParameterFlags, int newChecksum, Dictionary<ExtendedQualifiedName, CompileSignature> compileSignatures, ManagedFlattenedObjectBuffer builtVI, ClassRuntimeNameMapping precomputedMapping)
        {
            var providedFrontPanel = RuntimeFrontPanelCompileHelper.GetRuntimeFrontPanelProvider(targetDfir);
            var frontPanel = providedFrontPanel?.RuntimeFrontPanel ?? new CompiledFrontPanel();
            var fpDataItemMap = new Dictionary<string, int>();
            // The array is sized from DataItems.Count. This assumes GetDataItemsInJSONOrder
            // returns each data item exactly once; one more item would run past the end of the
            // array.
            var storageArray = new INativeDataItemStorage[targetDfir.DataItems.Count];
            int i = 0;
            foreach (var dataItem in GetDataItemsInJSONOrder(targetDfir))
            {
                int storageArrayIndex = i;
                // Assigning through the indexer means a repeated CompiledName keeps the last index
                // instead of throwing.
                fpDataItemMap[dataItem.CompiledName] = storageArrayIndex;
                storageArray[storageArrayIndex] = GetStorageForDataItem(dataItem);
                ++i;
            }

            var builtPackage = CreateBuiltPackage(
                specAndQName,
                Compiler.TargetName.ToString(),
                builtVI,
                frontPanel,
                fpDataItemMap,
                storageArray,
                this.Compiler.GetVersion(),
                targetDfir,
                GetRuntimeDependencies(targetDfir, compileSignatures.Keys));

            // The package is cached before the cache entry is created because the entry refers to
            // builtPackage.Token.
            Compiler.AddToBuiltPackagesCache(builtPackage);

            var cacheEntry = await Compiler.CreateStandardCompileCacheEntryFromDfirRootAsync(
                    CompileState.Compiled, targetDfir, compileSignatures, builtPackage.Token,
                    cancellationToken, progressToken, compileThreadState, false);

            var updatedSignature = GenerateCompileSignature(
                targetDfir, newConnectorPaneFlags, newParameterFlags, newChecksum, false, precomputedMapping);
            return new Tuple<CompileCacheEntry, CompileSignature>(cacheEntry, updatedSignature);
        }

        private async Task ApplyDfirTransformsAsync(SpecAndQName specAndQName, DfirRoot targetDfir, CompileCancellationToken cancellationToken, ProgressToken progressToken)
        {
            string[] transformTypesToSkip = { };
            Symbol skipTransforms;
            // SkipTransforms is a semicolon-separated list of transform class names, without
            // namespaces. For example, "FixedSizeArrayRemover;TimingNodeDecomposition" drops those
            // two steps. Generic transforms are matched by their runtime type name.
            if (specAndQName.BuildSpec.TryGetSymbol("SkipTransforms", out skipTransforms))
            {
                transformTypesToSkip = skipTransforms.Value.Split(';');
            }

            var transforms = DefaultDfirTransforms(specAndQName.BuildSpec, targetDfir, progressToken);
            if (transformTypesToSkip.Any())
            {
                // The filter is lazy, so DefaultDfirTransforms is enumerated only once, by the
                // scheduler.
                transforms = transforms.Where(t => !transformTypesToSkip.Contains(t.GetType().Name));
            }
            await DfirTransformSchedulerHelper.ApplyTransformsAsync(
                new[] { targetDfir },
                transforms,
                cancellationToken,
                progressToken,
                ScheduledActivityManager);
        }

        private async Task GetAllConnectorPanesAndSerializeDfirAsync(DfirRoot targetDfir, CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState, Dictionary<ExtendedQualifiedName, CompileSignature> compileSignatures, JSONSerializer serializer, NativeSourceBasedTypeInfo typeInfo)
        {
            var forkedStates = new List<ForkedCompileThreadState>();
            // Each signature lookup forks its own thread state because lookups can run on several
            // threads at once. The forks are collected so they can be disposed after all the
            // lookups have finished.
            GetCompileSignature getPaneInfo = async (name, signature) =>
            {
                // ConnectorPaneMapping.GetConnectorPaneSettings will run GPI on multiple threads, so we need
                // to be sure the compile thread states are unique and have their lifetimes attached to the
                // proper thread.
                var forkedState = ForkThreadState(compileThreadState, forkedStates);
                return await GetSignatureAsync(name, signature, compileSignatures, targetDfir, cancellationToken, progressToken, forkedState);
            };
            var connectorPaneMapping = new NativeConnectorPaneInfoMapping(getPaneInfo);

            var tasksToWaitOn = new List<Task>();
            // Only source-based subroutines called directly have their panes fetched in parallel.
            // Calls by reference are skipped here.
            foreach (var call in targetDfir.GetAllNodesIncludingSelf().OfType<MethodCall>().Where(call => call.IsSourceBasedSubroutine))
            {
                if (!call.IsCalledByReference)
                {
                    tasksToWaitOn.Add(this.ForkGetConnectorPaneSettingsAsync(connectorPaneMapping, call.TargetName, call.Overloads[call.ResolvedOverload]));
                }
            }
            foreach (var staticVIReference in targetDfir.GetAllNodesIncludingSelf().OfType<StaticVIReferenceNode>())
            {
                // Only get the connector pane settings for strictly typed references (other references are untyped)
                if (staticVIReference.StrictlyTypedVIReference)
                {
                    // Strictly typed references are awaited one at a time, after the parallel
                    // subroutine lookups have been started.
                    await connectorPaneMapping.GetConnectorPaneSettingsAsync(staticVIReference.FullTargetName, staticVIReference.ReferencedVIConnectorPaneType);
                }
            }

            if (tasksToWaitOn.Any())
            {
                // Cancellation is checked again after WhenAll because the forked lookups swallow
                // CompileCanceledException, so a cancelled build could still come back with
                // partial results.
                await Task.WhenAll(tasksToWaitOn.ToArray());

                // Depending on the order the operations completed, it's possible that some of them have partially done work flagged with a cancellation
                cancellationToken.ThrowIfCanceled();
            }

            // Forks are disposed only after every lookup task has completed. Disposing earlier
            // could pull a thread state out from under a running lookup.
            this.CleanupForkedThreadState(forkedStates);

            // Serialization happens last, once every connector pane the diagram refers to is in
            // the mapping.
            await serializer.SerializeAsync(targetDfir, connectorPaneMapping, typeInfo);
        }

        /// <summary>
        /// A NeedCompile state with no dependencies and default token and revision tells the caller
        /// to compile this routine again. The null signature means no signature is known yet.
        /// </summary>
        private Tuple<CompileCacheEntry, CompileSignature> CreateErrorEntryForRestart()
        {
            return new Tuple<CompileCacheEntry, CompileSignature>(new CompileCacheEntry(
                CompileState.NeedCompile,
                Enumerable.Empty<CodeDependency>(),
                Enumerable.Empty<SignatureDependencyEntry>(),
                Enumerable.Empty<RunnableExistenceDependencyEntry>(),
                Enumerable.Empty<ExistenceDependency>(),
                default(BuiltPackageToken),
                default(SemanticRevisionId)), null);
        }

        private ForkedCompileThreadState ForkThreadState(CompileThreadState state, List<ForkedCompileThreadState> forkedStates)
        {
            // The lock is needed because forks are requested from lookups running in parallel and
            // List is not thread safe.
            lock (forkedStates)
            {
                var forkedState = state.Fork();
                forkedStates.Add(forkedState);
                return forkedState;
            }
        }

        private void CleanupForkedThreadState(List<ForkedCompileThreadState> forkedStates)
        {
            foreach (var state in forkedStates)
            {
                state.Dispose();
            }
            forkedStates.Clear();
        }

        /// <summary>
        /// This returns at once when the settings are already cached. Otherwise it hands back the
        /// forked activity so the caller can wait on it.
        /// </summary>
        private Task ForkGetConnectorPaneSettingsAsync(NativeConnectorPaneInfoMapping connectorPaneMapping, ExtendedQualifiedName targetName, NIType signature)
        {
            Exception exceptionToThrow = null;
            ConnectorPaneSettings connectorPaneValue;
            if (connectorPaneMapping.TryGetExistingConnectorPaneSettingsAsync(targetName, signature, out connectorPaneValue))
            {
                return AsyncHelpers.CompletedTask;
            }

            try
            {
                return ScheduledActivityManager.ForkActivityAsync("Get Connector Pane Settings", async () =>
                {
                    try
                    {
                        await connectorPaneMapping.GetConnectorPaneSettingsAsync(targetName, signature);
                    }
                    catch (CompileCanceledException)
                    {
                        // Do nothing, all compiles involving the cancelled builds have already been cancelled.
                    }
                    catch (ObsoleteCompileSignatureException ex)
                    {
                        exceptionToThrow = ex;
                    }
                });
            }
            catch (InvalidOperationException)
            {
                // The ScheduledActivityManager uses the TPL scheduler internally, so this might throw if the queue has been cleared.
                CompileCanceledException.ThrowIt();
            }

            // exceptionToThrow is set inside the forked lambda, which has normally not run yet at
            // this point. An obsolete signature from the lookup is therefore seldom raised here.
            if (exceptionToThrow != null)
            {
                throw exceptionToThrow;
            }
            return AsyncHelpers.CompletedTask;
        }

        /// <summary>
        /// Returns an ICompiledBuiltPackage containing the target, its panel, and stub data item storage (i.e. containers that
        /// will store the values at runtime.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1022:AvoidExcessiveParameters", Justification = "using the param class would require a bunch of pointless allocations all over the place; all that param class was meant to do was make it easy to get the default implementation picked up if the .net eager compiler decides to cast to it")]
        protected virtual NativeVIBuiltPackage CreateBuiltPackage(SpecAndQName identity, string targetIdentity, ManagedFlattenedObjectBuffer builtVI, ICompiledPanel frontPanel, Dictionary<string, int> dataItemMap, INativeDataItemStorage[] dataItemStorageArray, uint compilerVersion, DfirRoot dfirRoot, IEnumerable<SpecAndQName> dependencies)
        {
            return new NativeVIBuiltPackage(identity, targetIdentity, builtVI, frontPanel, dataItemMap, dataItemStorageArray, compilerVersion, dependencies);
        }

        /// <summary>
        /// The default ordered list of DfirRootsMapTransforms <see cref="DfirRootsMap"/>.
        /// </summary>
        protected virtual IEnumerable<IDfirTransformBase> DefaultDfirTransforms(BuildSpec buildSpec, DfirRoot dfirRoot, ProgressToken progressToken)
        {
            yield return new TransformSemanticAnalysisStartTransform(Compiler, null);
            yield return new ChannelWireTypeReplaceTransform(Compiler.AnyMocCompiler);
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(ChannelWireTypeReplaceTransform));

            yield return new PreInliningAutomaticErrorHandlingDecomposition();
            yield return new InlineSubroutineTransform(Compiler, Compiler.AnyMocCompiler, new VIDefineInlining(), progressToken);
            yield return new DisableStructureDecomposition();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(DisableStructureDecomposition));

            yield return new FixedSizedArraysBehaviorEnforcer();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(FixedSizedArraysBehaviorEnforcer));

            // This transform only supports inserting coercions on primitive member access nodes with no ambiguity. It should be run after
            // inlining, since otherwise we may add extra nodes that will end up in other VIs being compiled. Be sure to rerun
            // if any transforms introduce new member access nodes that need coercion.
            yield return CoercionNodeDecomposition.CreateForExplicitCoercionInsertion(Compiler, true);
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(CoercionNodeDecomposition));

            yield return this.CreatePropertyNodeDecompositionTransform();
            yield return new TransformSemanticAnalysisPerformingTransform(false, "Plugin Node Decomposition");
            yield return new SanityCheckTypeDefinitionDependenciesTransform();
            yield return new NativeMethodCallPreambleDfirTransform(MethodCallPreambleDfirTransformManager.Preambles.Select(t => t.Value));
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(NativeMethodCallPreambleDfirTransform));

            yield return new PolymorphicDecomposerDfirTransform(new TransformSemanticAnalysisPerformingTransform(false, nameof(PolymorphicDecomposerDfirTransform)));

            foreach (var transform in MathPrimitiveDecompositionScheduler.DecomposeAll(buildSpec, TemplateRepository, NumericProfiler))
            {
                yield return transform;
            }
            yield return new ConfigurableDataTypeConversionInserterTransform();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(ConfigurableDataTypeConversionInserterTransform));

            // Property node decomposition runs a second time to catch nodes introduced by the math
            // and conversion steps above it.
            yield return this.CreatePropertyNodeDecompositionTransform();

            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(CompoundDecomposition));

            // Class dynamic dispatch must be replaced before primitive decomposition. The
            // decomposer needs to go away before primitive decomposition to eliminate any
            // Cluster Constants it introduced.
            yield return new MethodCallToDynamicDispatchTransform();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(MethodCallToDynamicDispatchTransform));

            yield return new LoopConditionInfiniteModeTransform();
            yield return new TimestampDecomposition(TemplateRepository);
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(TimestampDecomposition));
            yield return new PropertyNodeModeDecomposition();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(PropertyNodeModeDecomposition));
            yield return new TimedLoopDecomposition();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(TimedLoopDecomposition));
            yield return new WireInstanceOutAroundReadPropertyNodeTransform<PropertyNode>();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(WireInstanceOutAroundReadPropertyNodeTransform<PropertyNode>));
            yield return new WireInstanceOutAroundReadPropertyNodeTransform<ValueClassFieldAccessorNode>(type => true);
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(WireInstanceOutAroundReadPropertyNodeTransform<ValueClassFieldAccessorNode>));
            yield return new CompoundArithmeticSimplificationDfirTransform();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(CompoundArithmeticSimplificationDfirTransform));
            yield return new SquareSimplificationTransform();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(SquareSimplificationTransform));

            // This transform only supports decomposing primitive member access nodes with no ambiguity. It should be run after inlining,
            // since otherwise we may add extra nodes that will end up in other VIs being compiled. Be sure to rerun if any
            // transforms introduce new member access nodes that need coercion.
            yield return CoercionNodeDecomposition.CreateForCoercionDecomposition(Compiler, preventSignDemotion: false, requireFixedPointInputsAndOutputs: true);
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(CoercionNodeDecomposition));
            yield return new CoercionNodeSimplification();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(CoercionNodeSimplification));

            yield return new ComplexFixedPointSimplificationDfirTransform();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(ComplexFixedPointSimplificationDfirTransform));
            yield return new FixedPointIntegerConversionWordLengthReductionModeTransform();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(FixedPointIntegerConversionWordLengthReductionModeTransform));
            yield return new NodeDecompositionUsingVITemplate<TimingNodeBase>(new TimingNodeBaseDecomposition(), buildSpec, TemplateRepository);
            yield return new TimingNodeDecomposition();
            yield return new NativePrimitiveDecomposition();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(NativePrimitiveDecomposition));

            yield return new AutomaticErrorHandlingDecomposition();
            yield return new RemoveUnwiredOutputDataAccessors();
            // Analysis passes created with true come after the steps that remove or initialize
            // wires and data accessors.
            yield return new TransformSemanticAnalysisPerformingTransform(true, nameof(RemoveUnwiredOutputDataAccessors));
            yield return new WireFeedbackNodeInitializer();
            yield return new TransformSemanticAnalysisPerformingTransform(true, nameof(WireFeedbackNodeInitializer));
            yield return new UnwiredStackedStructureTunnelDecomposition();
            yield return new TransformSemanticAnalysisPerformingTransform(false, nameof(UnwiredStackedStructureTunnelDecomposition));

            yield return new EnableFrontPanelUpdatesOnReserveTransform();
            yield return new TransformSemanticAnalysisPerformingTransform(true, nameof(EnableFrontPanelUpdatesOnReserveTransform));
            yield return new TransformSemanticAnalysisEndTransform();

            // Family Profile transforms
            yield return CoercionNodeDecomposition.CreateForCoercionDecomposition(Compiler, preventSignDemotion: true, requireFixedPointInputsAndOutputs: false);
            yield return new FixedSizeArrayRemover();
            yield return new AddStaticVIReferencesForReserveDependencies();
            yield return new CodeProcedureSemanticAnalysisTransform();
        }

        private CompoundDecomposition CreatePropertyNodeDecompositionTransform()
        {
            // The class field accessor decomposer is added after the managed decomposers, so it is
            // tried last.
            var propertyNodeDecompositions = this.PropertyNodeDecompositionManager.Decomposers.Append(new NativeClassFieldAccessorPropertyNodeDecomposition());
            return new CompoundDecomposition(DecomposeStrategy.DecomposeDuringParallelTransformOnly,
                new PluginNodeObsoleteDecompositionStep(Compiler),
                new PluginNodeDecompositionStep(OverloadedPluginNodesBehavior.PreferNuggetPlugins, Compiler),
                new PropertyNodeDecompositionStep(propertyNodeDecompositions, Compiler)
            );
        }

        /// <summary>
        /// Gets the code id passed to the native compiler.
        /// </summary>
        protected virtual CodeId CodeId => NativeCompilerLibrary.DefaultCodeId;

        private async Task<NativeCompileSignature> GetSignatureAsync(ExtendedQualifiedName dependencyName, NIType dependencySignature, IDictionary<ExtendedQualifiedName, CompileSignature> compileSignatures, DfirRoot targetDfir, CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            cancellationToken.ThrowIfCanceled();

            // Try to get the signature....
            bool containsSignature = false;
            // The dictionary is shared by lookups running in parallel. Every read and write takes
            // this lock, but fetching the signature happens outside it, so two threads may fetch
            // the same one. Only the first result is kept.
            lock (compileSignatures)
            {
                containsSignature = compileSignatures.ContainsKey(dependencyName);
            }
            if (!containsSignature)
            {
                // First throws if the dependency is not listed in SignatureDependencies. A listed
                // dependency with no build spec is reported separately.
                var buildSpec = targetDfir.SignatureDependencies.First(d => d.Name == dependencyName).BuildSpec;
                if (buildSpec == null)
                {
                    throw new InvalidOperationException(LocalizationHelpers.NotLocalized("Signature dependency with null build spec:") + dependencyName);
                }
                var specAndQName = new SpecAndQName(buildSpec, dependencyName);

                var signature = await Compiler.GetCompileSignatureAsync(specAndQName, cancellationToken, progressToken, compileThreadState);
                lock (compileSignatures)
                {
                    if (!compileSignatures.ContainsKey(dependencyName))
                    {
                        compileSignatures.Add(dependencyName, signature);
                    }
                }
            }
            CompileSignature paneInfoSignature;
            lock (compileSignatures)
            {
                paneInfoSignature = compileSignatures[dependencyName];
            }

            // A function signature that does not match the cached one is accepted only while the
            // callee is marked CompilerReserved, meaning it is being compiled in this pass. In any
            // other state the cached signature is out of date and the compile has to restart.
            if (dependencySignature.IsFunction() && paneInfoSignature != null && !paneInfoSignature.MatchesSignature(dependencySignature))
            {
                // The multipass compiler can end up using a signature captured from a different pass.  Verify that the signature
                // we used was from a pass where the remote VI (or build spec target) had already been compiled, or abort back out
                // and restart compilation / reprediction.
                var buildSpec = targetDfir.SignatureDependencies.First(d => d.Name == dependencyName).BuildSpec;
                if (buildSpec == null)
                {
                    throw new InvalidOperationException(LocalizationHelpers.NotLocalized("Signature dependency with null build spec:") + dependencyName);
                }
                var specAndQName = new SpecAndQName(buildSpec, dependencyName);
                var compilerResult = await Compiler.GetCompileInformationAsync(specAndQName, cancellationToken, progressToken, compileThreadState);
                if (compilerResult.CompileCacheEntry.CompileState != CompileState.CompilerReserved)
                {
                    throw new ObsoleteCompileSignatureException(targetDfir.SpecAndQName, specAndQName);
                }

                // The replacement signature gets its mapping from this routine's diagram, starting
                // from an empty mapping, and takes its parameters from the caller's view of the
                // callee.
                var mapping = NativeCompileSignature.FillClassRuntimeNameMapping(targetDfir, ClassRuntimeNameMapping.Empty, this.Compiler.Cache);
                return new NativeCompileSignature(
                    dependencyName,
                    dependencySignature.GetCompileParameters(),
                    paneInfoSignature.Reentrancy,
                    paneInfoSignature.IsYielding,
                    paneInfoSignature.IsFunctional,
                    paneInfoSignature.ThreadAffinity,
                    paneInfoSignature.ShouldAlwaysInline,
                    paneInfoSignature.MayWantToInline,
                    paneInfoSignature.Priority,
                    paneInfoSignature.CallingConvention,
                    dependencySignature.GetParameters().Select(type => type.GetName()),
                    mapping);
            }
            // A stored signature of a different subclass becomes null here.
            return paneInfoSignature as NativeCompileSignature;
        }

        private IEnumerable<SpecAndQName> GetRuntimeDependencies(DfirRoot targetDfir, IEnumerable<ExtendedQualifiedName> calledMethodTargets)
        {
            // A set, so a callee that is also an existence or type dependency is listed only once.
            var dependencies = new HashSet<SpecAndQName>();
            foreach (var dependencyName in calledMethodTargets)
            {
                var buildSpec = targetDfir.SignatureDependencies.First(d => d.Name == dependencyName).BuildSpec;
                dependencies.Add(new SpecAndQName(buildSpec, dependencyName));
            }
            foreach (var existenceDependency in targetDfir.RunnableExistenceDependencies)
            {
                dependencies.Add(existenceDependency.SpecAndQName);
            }
            // User-defined classes and refnum typedefs that carry the UDR namespace and class
            // attributes are runtime dependencies even though they are never called.
            foreach (var externalTypeDependency in targetDfir.SignatureDependencies.Where(d => d.Signature.IsUserDefinedClass() || (d.Signature.IsTypedef() && d.Signature.HasRefnumUdrNamespaceAndClassAttributes())))
            {
                dependencies.Add(externalTypeDependency.SpecAndQName);
            }
            return dependencies;
        }

        private static IEnumerable<DataItem> GetDataItemsInJSONOrder(DfirRoot vi)
        {
            List<DataItem> connectorPaneDataItems, otherDataItems;
            vi.DataItems.SortDataItemsInConnectorPaneOrder(out connectorPaneDataItems, out otherDataItems);

            // The order of the data items in the file does not matter, but why not do it right?
            connectorPaneDataItems.AddRange(otherDataItems);
            return connectorPaneDataItems;
        }

        private static INativeDataItemStorage GetStorageForDataItem(DataItem dataItem)
        {
            // Buffered items always use the safe CLR type and skip the refnum and wrapper cases
            // below.
            if (dataItem.BufferSize > 1)
            {
                var storageType = GetSafeClrType(dataItem);
                return new BufferedNativeDataItemStorage(storageType, dataItem.BufferSize);
            }

            Type type;
            if (dataItem.DataType.HasRefnumAttribute())
            {
                switch (dataItem.DataType.GetRefnumOrTag())
                {
                    case RefnumOrTag.Refnum:
                        type = typeof(Refnum); // Refnum
                        break;
                    case RefnumOrTag.Tag:
                        type = typeof(string); // Tag
                        break;
                    case RefnumOrTag.TagRefnum:
                        type = typeof(TagRefnum); // Tag refnum
                        break;
                    default:
                        throw new ArgumentException("DataItem claims to be a refnum type, but we don't know how to handle it", nameof(dataItem));
                }
            }
            else
            {
                type = GetSafeClrType(dataItem);
            }

            // If all of the bindings are suitable for NativeDataWrapper, then use that instead
            if (dataItem.BindingInfo?.Count > 0 && dataItem.BindingInfo.All(SupportsNativeDataWrapper(type)))
            {
                type = typeof(NativeDataWrapper);
            }

            return new BasicNativeDataItemStorage(type);
        }

        private static Type GetSafeClrType(DataItem dataItem)
        {
            var type = dataItem.DataType.NITypeToRuntimeType();

            // MarshalAndStore doesn't know how to marshal the subclasses of ComplexNumber and Number, so map to the base classes.
            // We need to make sure the types match when copying the DataItemValue to the node's buffer.
            if (type.IsSubclassOf(typeof(ComplexNumber)))
            {
                return typeof(ComplexNumber);
            }
            else if (type.IsSubclassOf(typeof(Number)))
            {
                return typeof(Number);
            }
            else
            {
                return type;
            }
        }

        private static Func<DataItemBindingInfo, bool> SupportsNativeDataWrapper(Type clrType)
        {
            return bindingInfo => bindingInfo.Moderator?.SupportsNativeDataWrapper(clrType) ?? false;
        }

        private static readonly PriorityCriticalSection _nativeThreadCriticalSection = new PriorityCriticalSection();
    }
}
