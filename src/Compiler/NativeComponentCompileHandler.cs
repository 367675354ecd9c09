using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Component;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.MocCommon.Components.Compiler;
using NationalInstruments.SourceModel;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Base compile handler of native components (applications and GLLs). It compiles the
    /// component's members, lets the derived handler check their build results, then runs the
    /// derived handler's file builders into the component's output folder.
    /// </summary>
    public abstract class NativeComponentCompileHandler : NativeTargetCompileHandler
    {
        /// <summary>
        /// Messages about members that failed to compile go under this category.
        /// </summary>
        private const string MemberErrorCategory = "NationalInstruments.NativeTarget.Compiler.NativeComponentCompileHandler";

        /// <summary>
        /// Constructs the handler.
        /// </summary>
        /// <param name="parent">The native compiler that invokes this compile handler.</param>
        /// <param name="scheduledActivityManager">The scheduler used by the native compiler.</param>
        /// <param name="host">The composition host of the target envoy.</param>
        /// <param name="owningComponentInformationRetriever">Finds the component that owns a member.</param>
        protected NativeComponentCompileHandler(NativeTargetCompiler parent, IScheduledActivityManager scheduledActivityManager, ICompositionHost host, OwningComponentInformationRetriever owningComponentInformationRetriever)
            : base(parent, scheduledActivityManager)
        {
            Host = host;
            OwningComponentInformationRetriever = owningComponentInformationRetriever;
        }

        /// <summary>
        /// The composition host of the target envoy.
        /// </summary>
        protected ICompositionHost Host { get; }

        /// <summary>
        /// Finds the component that owns a member.
        /// </summary>
        protected OwningComponentInformationRetriever OwningComponentInformationRetriever { get; }

        /// <inheritdoc/>
        public override PropertyNodeInstanceTypeChecker PropertyNodeChecker => node => false;

        /// <inheritdoc/>
        public override bool IsDefaultBuildSpecEager() => true;

        /// <inheritdoc/>
        public override CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature)
        {
            return GenerateCompileSignature(targetDfir, 0, null, true);
        }

        /// <summary>
        /// Compiles the members of the component, checks their results, and builds the component's files.
        /// </summary>
        public override async Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(SpecAndQName specAndQName, DfirRoot targetDfir, CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            Log.Assert(3120511943u, CanHandleThis(targetDfir.RuntimeType), "Should not have been called for this build spec");
            DfirMessageHelper.MarkErrorCategoryChanged(targetDfir, MemberErrorCategory);
            var component = targetDfir.GetComponentRoot();

            // Members are compiled one after another, each with a child build spec of the component's spec.
            var compileInformation = new Dictionary<ExtendedQualifiedName, CompileInformation>();
            var memberSpecs = new List<SpecAndQName>();
            foreach (var member in component.Members)
            {
                cancellationToken.ThrowIfCanceled();
                var memberSpec = new SpecAndQName(Compiler.CreateChildBuildSpec(specAndQName.BuildSpec, member.ExtendedQualifiedName), member.ExtendedQualifiedName);
                memberSpecs.Add(memberSpec);
                var information = await Compiler.GetCompileInformationAsync(memberSpec, cancellationToken, progressToken, compileThreadState);
                compileInformation[member.ExtendedQualifiedName] = information;
                if (information.CompileSignature == null || !information.CompileCacheEntry.BuiltPackageToken.IsValid)
                {
                    DfirMessageHelper.SetDfirMessage(member, new DfirMessage(MessageSeverity.Error, MemberErrorCategory, ComponentModelOfComputationUserMessage.MemberFailedToCompile, member.ExtendedQualifiedName.ToString()));
                }
            }

            var builtPackages = new List<IBuiltPackage>();
            if (!HasErrors(targetDfir, component))
            {
                var visited = new HashSet<SpecAndQName>();
                foreach (var memberSpec in memberSpecs)
                {
                    await AddBuiltPackagesBottomUpAsync(memberSpec, visited, builtPackages, cancellationToken, progressToken, compileThreadState);
                }
            }

            var componentBuildResult = new ComponentBuildResult(
                compileInformation,
                builtPackages,
                component.EnumerateTopLevelMembers().Select(member => member.ExtendedQualifiedName),
                component.EnumerateExportedMembers().Select(member => member.ExtendedQualifiedName),
                builtPackages.OfType<IDependsOnExternalFiles>().Select(package => (SpecAndQName)((IBuiltPackage)package).RuntimeEntityIdentity));

            if (!HasErrors(targetDfir, component))
            {
                SemanticallyAnalyzeMemberBuildResults(targetDfir, componentBuildResult);
            }
            if (HasErrors(targetDfir, component))
            {
                return new Tuple<CompileCacheEntry, CompileSignature>(await ReflectErrorsAndCreateErrorCacheEntry(targetDfir, cancellationToken, progressToken, compileThreadState), null);
            }

            // The file builders run only for a component whose members all compiled and passed the checks.
            var fileBuilders = CreateFileBuilders(targetDfir, componentBuildResult).ToList();
            foreach (var fileBuilder in fileBuilders)
            {
                cancellationToken.ThrowIfCanceled();
                await fileBuilder.BuildAsync(component.OutputFolderPath, cancellationToken);
            }

            var builtPackage = new NativeComponentBuiltPackage(
                specAndQName,
                Compiler.TargetName,
                component.OutputFolderPath,
                fileBuilders.Select(fileBuilder => fileBuilder.OutputRelativeFilePath),
                Compiler.GetVersion(),
                memberSpecs);
            Compiler.AddToBuiltPackagesCache(builtPackage);

            var memberSignatures = compileInformation.ToDictionary(pair => pair.Key, pair => pair.Value.CompileSignature);
            var cacheEntry = await Compiler.CreateStandardCompileCacheEntryFromDfirRootAsync(
                CompileState.Built, targetDfir, memberSignatures, builtPackage.Token, cancellationToken, progressToken, compileThreadState);
            return new Tuple<CompileCacheEntry, CompileSignature>(cacheEntry, GenerateCompileSignature(targetDfir, 0, null, false));
        }

        /// <summary>
        /// Checks the compiled members; errors are set as messages on the root or its members.
        /// </summary>
        /// <param name="targetDfir">The component's root.</param>
        /// <param name="componentBuildResult">The build results of the members.</param>
        protected virtual void SemanticallyAnalyzeMemberBuildResults(DfirRoot targetDfir, ComponentBuildResult componentBuildResult)
        {
        }

        /// <summary>
        /// The file builders that make the component's files from the members' build results.
        /// </summary>
        /// <param name="targetDfir">The component's root.</param>
        /// <param name="componentBuildResult">The build results of the members.</param>
        protected abstract IEnumerable<IFileBuilder> CreateFileBuilders(DfirRoot targetDfir, ComponentBuildResult componentBuildResult);

        private static bool HasErrors(DfirRoot targetDfir, ComponentRoot component)
        {
            return targetDfir.HasAnyErrors()
                || component.Members.Any(member => member.GetDfirMessages().Any(message => message.IsError));
        }

        /// <summary>
        /// Adds the package of <paramref name="specAndQName"/> after the packages it depends on,
        /// compiling dependencies that were not compiled yet.
        /// </summary>
        private async Task AddBuiltPackagesBottomUpAsync(SpecAndQName specAndQName, HashSet<SpecAndQName> visited, List<IBuiltPackage> builtPackages,
            CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            if (!visited.Add(specAndQName))
            {
                return;
            }
            var builtPackage = Compiler.GetBuiltPackage(specAndQName);
            if (builtPackage == null)
            {
                await Compiler.GetCompileInformationAsync(specAndQName, cancellationToken, progressToken, compileThreadState);
                builtPackage = Compiler.GetBuiltPackage(specAndQName);
            }
            foreach (var dependency in builtPackage.GetDependencies().OfType<SpecAndQName>())
            {
                await AddBuiltPackagesBottomUpAsync(dependency, visited, builtPackages, cancellationToken, progressToken, compileThreadState);
            }
            builtPackages.Add(builtPackage);
        }
    }
}
