// Stand-in for the host framework's TargetCompileHandler: compiles the roots of the runtime types it accepts
// for its DelegatingTargetCompiler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    public abstract class TargetCompileHandler
    {
        protected TargetCompileHandler(DelegatingTargetCompiler compiler, IScheduledActivityManager scheduledActivityManager)
        {
            Compiler = compiler;
            ScheduledActivityManager = scheduledActivityManager;
        }

        public DelegatingTargetCompiler Compiler { get; }

        public IScheduledActivityManager ScheduledActivityManager { get; }

        /// <summary>Whether this handler compiles roots of <paramref name="runtimeType"/>.</summary>
        public abstract bool CanHandleThis(DfirRootRuntimeType runtimeType);

        public virtual bool IsDefaultBuildSpecEager() => false;

        /// <summary>The signature the root will have once compiled, without compiling it.</summary>
        public abstract CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature);

        /// <summary>Compiles the root into a cache entry (with a built package in the compiler's cache) and its signature.</summary>
        public abstract Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(SpecAndQName specAndQName, DfirRoot targetDfir,
            CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState);

        /// <summary>The cache entry of a root whose compile failed.</summary>
        public virtual Task<CompileCacheEntry> CreateErrorCacheEntryAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken,
            ProgressToken progressToken, CompileThreadState compileThreadState, bool throwIfObsoleteSignaturesFound)
        {
            return Task.FromResult(new CompileCacheEntry(CompileState.CompileFailed, dfirRoot.CodeDependencies,
                Enumerable.Empty<SignatureDependencyEntry>(), Enumerable.Empty<RunnableExistenceDependencyEntry>(),
                dfirRoot.ExistenceDependencies, default(ExecutionFramework.BuiltPackageToken), dfirRoot.GetSemanticRevisionId()));
        }

        /// <summary>
        /// Marks the root as failed (its messages stay on it for the caller to show) and makes its error cache entry.
        /// </summary>
        protected Task<CompileCacheEntry> ReflectErrorsAndCreateErrorCacheEntry(DfirRoot targetDfir, CompileCancellationToken cancellationToken,
            ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            return CreateErrorCacheEntryAsync(targetDfir, cancellationToken, progressToken, compileThreadState, false);
        }
    }
}
