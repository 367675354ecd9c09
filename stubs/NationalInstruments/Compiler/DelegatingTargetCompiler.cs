// Stand-in for the host framework's DelegatingTargetCompiler: a target compiler that hands each root to the
// compile handler (made from its factories) whose CanHandleThis accepts the root's runtime type, and keeps
// the built packages, cache entries and signatures in memory; a handler's exception is reported as the compile's failure.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    public abstract class DelegatingTargetCompiler : TargetCompiler
    {
        private readonly Dictionary<BuiltPackageToken, IBuiltPackage> _builtPackagesByToken = new Dictionary<BuiltPackageToken, IBuiltPackage>();
        private readonly Dictionary<SpecAndQName, IBuiltPackage> _builtPackages = new Dictionary<SpecAndQName, IBuiltPackage>();
        private readonly Dictionary<SpecAndQName, Task<CompileInformation>> _compiles = new Dictionary<SpecAndQName, Task<CompileInformation>>();
        private readonly Dictionary<SpecAndQName, DfirRoot> _dfirRoots = new Dictionary<SpecAndQName, DfirRoot>();
        private long _nextToken;

        /// <summary>The items whose compiles the current flow of calls is inside, with their roots.</summary>
        private readonly AsyncLocal<Dictionary<SpecAndQName, DfirRoot>> _compiling = new AsyncLocal<Dictionary<SpecAndQName, DfirRoot>>();

        /// <summary>Builds the handlers from <paramref name="factories"/> here, before a derived constructor body runs.</summary>
        protected DelegatingTargetCompiler(IAnyMocCompiler mocCompiler, IScheduledActivityManager scheduledActivityManager, IPersistentCache cache,
            QualifiedName targetQualifiedName, IEnumerable<ITargetCompileHandlerFactory> factories)
        {
            AnyMocCompiler = mocCompiler;
            ScheduledActivityManager = scheduledActivityManager ?? new InlineScheduledActivityManager();
            Cache = cache ?? new PersistentCache();
            TargetName = targetQualifiedName;
            TargetCompileHandlers = (factories ?? Enumerable.Empty<ITargetCompileHandlerFactory>())
                .Select(f => f.Create(this, ScheduledActivityManager)).Where(h => h != null).ToList();
        }

        public IAnyMocCompiler AnyMocCompiler { get; }

        public IScheduledActivityManager ScheduledActivityManager { get; }

        public IPersistentCache Cache { get; }

        public QualifiedName TargetName { get; }

        public IEnumerable<TargetCompileHandler> TargetCompileHandlers { get; }

        /// <summary>The handler that takes roots of <paramref name="runtimeType"/>, or null.</summary>
        public TargetCompileHandler GetHandler(DfirRootRuntimeType runtimeType) => TargetCompileHandlers.FirstOrDefault(h => h.CanHandleThis(runtimeType));

        /// <summary>Gives the package a token and keeps it under its token and its identity.</summary>
        public void AddToBuiltPackagesCache(IBuiltPackage builtPackage)
        {
            lock (_builtPackages)
            {
                builtPackage.Token = new BuiltPackageToken(++_nextToken);
                _builtPackagesByToken[builtPackage.Token] = builtPackage;
                if (builtPackage.RuntimeEntityIdentity is SpecAndQName identity)
                {
                    _builtPackages[identity] = builtPackage;
                }
            }
        }

        /// <summary>The package last built for <paramref name="specAndQName"/>, or null.</summary>
        public IBuiltPackage GetBuiltPackage(SpecAndQName specAndQName)
        {
            lock (_builtPackages)
            {
                return _builtPackages.TryGetValue(specAndQName, out var package) ? package : null;
            }
        }

        /// <summary>The package of <paramref name="token"/>, or null.</summary>
        public IBuiltPackage GetBuiltPackage(BuiltPackageToken token)
        {
            lock (_builtPackages)
            {
                return _builtPackagesByToken.TryGetValue(token, out var package) ? package : null;
            }
        }

        /// <summary>
        /// Compiles <paramref name="targetDfir"/> (named by <paramref name="specAndQName"/>) through its handler,
        /// keeps its cache entry and signature, and returns them.
        /// </summary>
        public Task<CompileInformation> CompileAsync(SpecAndQName specAndQName, DfirRoot targetDfir, CompileCancellationToken cancellationToken = null,
            ProgressToken progressToken = null, CompileThreadState compileThreadState = null)
        {
            lock (_compiles)
            {
                var task = CompileCoreAsync(specAndQName, targetDfir, cancellationToken ?? new CompileCancellationToken(),
                    progressToken ?? new ProgressToken(), compileThreadState ?? new CompileThreadState());
                _compiles[specAndQName] = task;
                return task;
            }
        }

        /// <summary>The compile information of an item, compiling it (its DFIR from the any-MoC compiler) when not done yet.</summary>
        public Task<CompileInformation> GetCompileInformationAsync(SpecAndQName specAndQName, CompileCancellationToken cancellationToken,
            ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            // An item asked for while its own compile is under way in this flow (recursion) gets its predicted
            // signature, since waiting for the compile would never end.
            var compiling = _compiling.Value;
            if (compiling != null && compiling.TryGetValue(specAndQName, out var compilingRoot))
            {
                return Task.FromResult(new CompileInformation(null, PredictCompileSignature(compilingRoot)));
            }
            lock (_compiles)
            {
                if (_compiles.TryGetValue(specAndQName, out var existing))
                {
                    return existing;
                }
                var task = FetchAndCompileAsync(specAndQName, cancellationToken, progressToken, compileThreadState);
                _compiles[specAndQName] = task;
                return task;
            }
        }

        /// <summary>The compile signature of an item, compiling it when not done yet.</summary>
        public async Task<CompileSignature> GetCompileSignatureAsync(SpecAndQName specAndQName, CompileCancellationToken cancellationToken,
            ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            return (await GetCompileInformationAsync(specAndQName, cancellationToken, progressToken, compileThreadState)).CompileSignature;
        }

        /// <summary>The signature a root will have, as its handler predicts it.</summary>
        public CompileSignature PredictCompileSignature(DfirRoot targetDfir, CompileSignature previousSignature = null) =>
            FindHandler(targetDfir).PredictCompileSignatureCore(targetDfir, previousSignature);

        /// <summary>
        /// A cache entry for a root compiled by a handler: its code and existence dependencies, the signatures it used
        /// (<paramref name="compileSignatures"/> and those of its signature dependencies) and the package token.
        /// </summary>
        public async Task<CompileCacheEntry> CreateStandardCompileCacheEntryFromDfirRootAsync(CompileState compileState, DfirRoot targetDfir,
            Dictionary<ExtendedQualifiedName, CompileSignature> compileSignatures, BuiltPackageToken builtPackageToken,
            CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState,
            bool throwIfObsoleteSignaturesFound = false)
        {
            var signatureEntries = new List<SignatureDependencyEntry>();
            foreach (var pair in compileSignatures)
            {
                signatureEntries.Add(new SignatureDependencyEntry(new SpecAndQName(targetDfir.BuildSpec, pair.Key), pair.Value, DependencyStatus.UpToDate));
            }
            foreach (var dependency in targetDfir.SignatureDependencies)
            {
                if (compileSignatures.ContainsKey(dependency.SpecAndQName.QualifiedName))
                {
                    continue;
                }
                var signature = await GetCompileSignatureAsync(dependency.SpecAndQName, cancellationToken, progressToken, compileThreadState);
                if (signature == null && throwIfObsoleteSignaturesFound)
                {
                    throw new ObsoleteCompileSignatureException();
                }
                signatureEntries.Add(new SignatureDependencyEntry(dependency.SpecAndQName, signature, DependencyStatus.UpToDate));
            }
            return new CompileCacheEntry(compileState, targetDfir.CodeDependencies, signatureEntries,
                DependencyStatusUtilities.EvaluateStatusOfRunnableExistenceDependencies(targetDfir), targetDfir.ExistenceDependencies,
                builtPackageToken, targetDfir.GetSemanticRevisionId());
        }

        /// <summary>
        /// Keeps <paramref name="dfirRoot"/>, a root the host built itself (a VI template's, a dynamic API's method), to be
        /// compiled under its name when a caller asks for it.
        /// </summary>
        public void AddDfirRoot(DfirRoot dfirRoot)
        {
            lock (_dfirRoots)
            {
                _dfirRoots[dfirRoot.SpecAndQName] = dfirRoot;
            }
        }

        /// <summary>Routes the root to the handler whose CanHandleThis accepts its runtime type.</summary>
        protected virtual Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(SpecAndQName specAndQName, DfirRoot targetDfir,
            CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            return FindHandler(targetDfir).BackEndCompileAsyncCore(specAndQName, targetDfir, cancellationToken, progressToken, compileThreadState);
        }

        private TargetCompileHandler FindHandler(DfirRoot targetDfir) =>
            GetHandler(targetDfir.RuntimeType)
            ?? throw new CompileException("No compile handler of target " + TargetName + " compiles roots of type " + targetDfir.RuntimeType + ".");

        private async Task<CompileInformation> FetchAndCompileAsync(SpecAndQName specAndQName, CompileCancellationToken cancellationToken,
            ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            await Task.Yield();
            DfirRoot dfirRoot;
            lock (_dfirRoots)
            {
                _dfirRoots.TryGetValue(specAndQName, out dfirRoot);
            }
            if (dfirRoot == null && AnyMocCompiler != null)
            {
                dfirRoot = await AnyMocCompiler.GetTargetDfirAsync(specAndQName, cancellationToken, progressToken, "Compile");
            }
            if (dfirRoot == null)
            {
                throw new CompileException("No DFIR for " + specAndQName + ".");
            }
            return await CompileCoreAsync(specAndQName, dfirRoot, cancellationToken, progressToken, compileThreadState);
        }

        private async Task<CompileInformation> CompileCoreAsync(SpecAndQName specAndQName, DfirRoot targetDfir, CompileCancellationToken cancellationToken,
            ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            var compiling = new Dictionary<SpecAndQName, DfirRoot>(_compiling.Value ?? new Dictionary<SpecAndQName, DfirRoot>());
            compiling[specAndQName] = targetDfir;
            _compiling.Value = compiling;
            Tuple<CompileCacheEntry, CompileSignature> result;
            try
            {
                result = await BackEndCompileAsyncCore(specAndQName, targetDfir, cancellationToken, progressToken, compileThreadState);
            }
            catch (Exception e) when (!(e is CompileException || e is OperationCanceledException || e is ObsoleteCompileSignatureException))
            {
                // A handler's exception is the compile's failure; cancellations and obsolete signatures go on to their callers.
                throw new CompileException("The compile of " + specAndQName + " failed.", e);
            }
            using (Cache.AcquireWriteLock())
            {
                Cache.DependenciesCache[specAndQName] = result.Item1;
            }
            return new CompileInformation(result.Item1, result.Item2);
        }
    }
}
