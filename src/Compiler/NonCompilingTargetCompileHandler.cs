/*
 * Registers a compile handler for DFIR roots whose runtime type is NonCompilingType, so those
 * roots skip real code generation. The exported factory-factory is bound to the "AnyTarget"
 * keyword and builds the handler factory through the host, and that factory creates one handler
 * per target compiler. When a back-end compile is requested, the handler caches an empty built
 * package, builds a standard compile cache entry marked BackEndCompiled, and pairs it with the
 * same parameterless signature it would predict.
 */
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.SourceModel.Envoys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler
{
    internal sealed class NonCompilingCompileHandler : TargetCompileHandler
    {
        public NonCompilingCompileHandler(
            DelegatingTargetCompiler targetCompiler,
            IScheduledActivityManager scheduledActivityManager)
            : base(targetCompiler, scheduledActivityManager)
        {
        }

        public override bool CanHandleThis(DfirRootRuntimeType runtimeType)
        {
            // Returns true for exactly one runtime type and false for every other one.
            return runtimeType == DfirRootRuntimeType.NonCompilingType;
        }

        public override bool IsDefaultBuildSpecEager()
        {
            return false;
        }

        public override CompileSignature PredictCompileSignatureCore(
            DfirRoot targetDfir,
            CompileSignature previousSignature)
        {
            // The signature depends only on the root's output name, reentrancy and inline flag,
            // which fills both inline arguments. previousSignature is ignored, so two predictions
            // match whenever those three values match.
            return new CompileSignature(
                targetDfir.BuildSpec.OutputName,
                Enumerable.Empty<CompileSignatureParameter>(),
                targetDfir.Reentrancy,
                false,
                false,
                ThreadAffinity.NoAffinity,
                targetDfir.InlineIntoCaller,
                targetDfir.InlineIntoCaller,
                ExecutionPriority.Normal,
                CallingConvention.StdCall);
        }

        public override async Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(
            SpecAndQName specAndQName,
            DfirRoot targetDfir,
            CompileCancellationToken cancellationToken,
            ProgressToken progressToken,
            CompileThreadState compileThreadState)
        {
            // Guards against being dispatched for a runtime type that CanHandleThis rejects.
            Log.Assert(2267737782u, CanHandleThis(targetDfir.RuntimeType), "Should not have been called for this build spec");

            // The package lists no dependencies. It is added to the built-packages cache, and its
            // token ties the cache entry created below to it.
            IBuiltPackage builtPackage = new EmptyBuiltPackage(specAndQName, this.Compiler.TargetName.ToString(), Enumerable.Empty<SpecAndQName>());
            this.Compiler.AddToBuiltPackagesCache(builtPackage);
            // An empty signature map is passed, so the entry records no callee signatures.
            var compileCacheEntry = await this.Compiler.CreateStandardCompileCacheEntryFromDfirRootAsync(
                CompileState.BackEndCompiled,
                targetDfir,
                new Dictionary<NationalInstruments.Linking.ExtendedQualifiedName, CompileSignature>(),
                builtPackage.Token,
                cancellationToken,
                progressToken,
                compileThreadState,
                true);

            // Passing null gives the same signature that was predicted before the compile, so the
            // prediction and the compiled result agree.
            var signature = this.PredictCompileSignatureCore(targetDfir, null);
            return Tuple.Create(compileCacheEntry, signature);
        }
    }

    /// <summary>
    /// Envoy service factory that creates the <see cref="NonCompilingCompileHandlerFactory"/>.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
    [BindsToKeyword("AnyTarget")]
    public class NonCompilingCompileHandlerFactoryFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return Host.CreateInstance<NonCompilingCompileHandlerFactory>();
        }
    }

    public sealed class NonCompilingCompileHandlerFactory
        : EnvoyService, ITargetCompileHandlerFactory
    {
        public TargetCompileHandler Create(
            DelegatingTargetCompiler targetCompiler,
            IScheduledActivityManager scheduledActivityManager)
        {
            // The factory keeps no state, and each call returns a new handler for the given
            // compiler.
            return new NonCompilingCompileHandler(targetCompiler, scheduledActivityManager);
        }
    }
}
