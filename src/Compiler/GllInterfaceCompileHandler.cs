using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using NationalInstruments.MocCommon.Components.Compiler;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Compile handler for GLL Interface components / pySGL interface components
    /// </summary>
    public sealed class GllInterfaceCompileHandler : NativeTargetCompileHandler
    {
        /// <summary>
        /// The constructor for the CompileHandler
        /// </summary>
        /// <param name="parent">Parent LocalCompiler</param>
        /// <param name="scheduledActivityManager">Scheduled Activity Manager of the compiler</param>
        public GllInterfaceCompileHandler(NativeTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
            : base(parent, scheduledActivityManager)
        {
        }

        /// <inheritdoc/>
        public override PropertyNodeInstanceTypeChecker PropertyNodeChecker
        {
            // A new checker is built on each get; its predicate rejects every instance type.
            get
            {
                return new PropertyNodeInstanceTypeChecker(instanceType => { return false; });
            }
        }

        /// <inheritdoc/>
        public override bool CanHandleThis(DfirRootRuntimeType runtimeType)
        {
            // Only built-component roots reach this handler; any other runtime type trips the
            // assert in BackEndCompileAsyncCore.
            return runtimeType == DfirRootRuntimeType.BuiltGComponentType;
        }

        /// <inheritdoc/>
        public override bool IsDefaultBuildSpecEager()
        {
            return true;
        }

        /// <inheritdoc/>
        public override CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature)
        {
            // The prediction passes the same arguments as the real compile except the last flag,
            // so a prediction can be compared with the signature the compile produces.
            return GenerateCompileSignature(targetDfir, 0, null, true);
        }

        /// <summary>
        /// Performs a overriden back-end compile that gets called by base class's
        /// BackEndCompileAsync method (and only that method), which performs generic tasks
        /// such as setting up CompileCancellationToken propagation.
        /// <para/>
        /// The base class also provides a wealth of flexibility to perform target-specific
        /// tasks by overriding protected virtual methods that get called by this method
        /// </summary>
        /// <param name="specAndQName">Spec and QName of the root DFIR to compile</param>
        /// <param name="targetDfir">Input DFIR to compile</param>
        /// <param name="cancellationToken"> A token used to specify if the compile should be cancelled. </param>
        /// <param name="progressToken"> A token used to place information into a GUI. </param>
        /// <param name="compileThreadState"> A token used to do profiling of the back end compilation. </param>
        /// <returns>
        /// The cache entry into which this method stores the artifacts of the compilation
        /// and the new compile signature of the target DFIR.
        /// </returns>
        public override async Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(
            SpecAndQName specAndQName,
            DfirRoot targetDfir,
            CompileCancellationToken cancellationToken,
            ProgressToken progressToken,
            CompileThreadState compileThreadState)
        {
            // The assert only logs; execution continues even if the runtime type does not match.
            Log.Assert(633107154, CanHandleThis(targetDfir.RuntimeType), "Should not have been called for this build spec");
            // Nothing below sets this, so the cache entry is always marked as succeeded.
            bool failed = false;

            // We can now find out the path of the component
            var builtComponentAttribute = GllInterfaceCompileHelper.GetBuiltComponentFunctionAttribute(targetDfir);

            // Create a built package
            NativeComponentBuiltPackage componentBuiltPackage = new NativeComponentBuiltPackage(
                specAndQName,
                Compiler.TargetName,
                string.Empty,
                new string[] { builtComponentAttribute.PathOnDisk },
                Compiler.GetVersion(),
                new List<SpecAndQName>());
            // The package is cached before the cache entry is built, because the entry refers to
            // it only by its token.
            Compiler.AddToBuiltPackagesCache(componentBuiltPackage);

            // Create compile signature entry
            List<SignatureDependencyEntry> subvis = new List<SignatureDependencyEntry>();

            // No subVI dependencies are recorded, since the component is an existing binary on
            // disk rather than compiled members.
            var compileCacheEntry = new CompileCacheEntry(failed ? CompileState.CompileFailed : CompileState.Succeeded,
                targetDfir.CodeDependencies,
                subvis,
                DependencyStatusUtilities.EvaluateStatusOfRunnableExistenceDependencies(targetDfir),
                targetDfir.ExistenceDependencies,
                componentBuiltPackage.Token,
                targetDfir.GetSemanticRevisionId());

            // Generated after the entry so that the returned signature reflects the final compile,
            // not the prediction.
            var compileSignature = GenerateCompileSignature(targetDfir, 0, null, false);

            return new Tuple<CompileCacheEntry, CompileSignature>(compileCacheEntry, compileSignature);
        }
    }
}
