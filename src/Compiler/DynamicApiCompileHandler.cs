using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;

namespace  NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// A Compile Handler analyzes a piece of <see cref="DfirRoot"/>, and transforms the code within into executables based on
    /// information from the language definition. The Compile Handler also specifies how to link the executables together.
    /// </summary>
    public sealed class DynamicApiCompileHandler : NativeTargetCompileHandler
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="compiler">The <see cref="NativeTargetCompiler"/> associated with this handler.</param>
        /// <param name="scheduledActivityManager">The manager to use to create scheduled activities.</param>
        public DynamicApiCompileHandler(NativeTargetCompiler compiler, IScheduledActivityManager scheduledActivityManager)
            :
            base(compiler, scheduledActivityManager)
        {
        }

        #region TargetCompileHandler Members

        /// <inheritdoc />
        public override bool CanHandleThis(DfirRootRuntimeType runtimeType)
        {
            // Handles only DynamicApiType roots; the assertion in BackEndCompileAsyncCore relies
            // on this.
            return runtimeType == DfirRootRuntimeType.DynamicApiType;
        }

        /// <inheritdoc />
        public override bool IsDefaultBuildSpecEager()
        {
            return true;
        }

        /// <inheritdoc />
        public override CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature)
        {
            // In the case of DynamicApi we don't actually compile the vi into methods, so we don't actually
            // have any real information about our dependencies until after the vi has been compiled.
            // Because we're not actually dependent on this information to be valid (for use by DynamicApiInformation,
            // or classruntimenamemapping) we don't even have to cache the different dependencies in our signature.
            return new DynamicApiCompileSignature(targetDfir.Name);
        }

        /// <summary>
        /// Perform a back end compilation for the <see cref="CompileOptionGroup.BackEnd"/>.
        /// </summary>
        /// <param name="specAndQName">Incoming SpecAndQName.</param>
        /// <param name="targetDfir">Incoming DfirRoot to compile</param>
        /// <param name="cancellationToken">Compile engine's cancellation token.</param>
        /// <param name="progressToken">Compile engine's progress token.</param>
        /// <param name="compileThreadState">Compile thread state</param>
        /// <returns>A tuple containing the compile cache entry and compile signature.</returns>
        public override async Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(
            SpecAndQName specAndQName,
            DfirRoot targetDfir,
            CompileCancellationToken cancellationToken,
            ProgressToken progressToken,
            CompileThreadState compileThreadState)
        {
            // Guards against being called for a root this handler does not handle.
            Log.Assert(1865874408, CanHandleThis(targetDfir.RuntimeType), "Should not have been called for this build spec");

            // Need to add dependencies on the target groups api refnum.
            var apiDependencies = Compiler.Cache.DependenciesCache.GetDynamicApiDependency(targetDfir.SpecAndQName);
            // Each API dependency yields two runnable existence dependencies: one under a child
            // build spec of this spec, and one for the dependency's name as given.
            var runnableExistenceDepDfirList =
                apiDependencies.Select(dynApiDep =>
                    {
                        // Extra info is stripped before the name is used to create the child build
                        // spec.
                        var depSpecAndQName = dynApiDep.QualifiedName.StripExtraInfo();
                        // Adding our own buildspec to all of the dynAPI's children makes sure seq comp occurrs in the correct order.
                        var dynApiDepBuildSpec = specAndQName.BuildSpec.TargetCompiler.CreateChildBuildSpec(specAndQName.BuildSpec, depSpecAndQName);
                        return new SpecAndQName(dynApiDepBuildSpec, depSpecAndQName);
                    })
                .Concat(apiDependencies) // We also need to statically link all the types captured by this VI's dynamic api
                .Select(depSpecAndQName => new RunnableExistenceDependency(depSpecAndQName));
            
            // targetDfir is both the owner and the receiver of the new dependencies.
            targetDfir.AddDependencies(targetDfir, runnableExistenceDependencies: runnableExistenceDepDfirList);

            // Actually compile the VI.
            await Compiler.GetCompileInformationAsync(DynamicApiHelper.CreateDynamicMethodSpecAndQNameFromApiSpecAndQName(targetDfir.SpecAndQName), cancellationToken, progressToken, compileThreadState);
            // No code is emitted here. The package only records runtime dependencies, and these
            // include the ones added above.
            var builtPackage = new EmptyBuiltPackage(
                targetDfir.SpecAndQName,
                Compiler.TargetName.ToString(),
                GetRuntimeDependencies(targetDfir)
            );
            // The package's token also goes into the cache entry returned below.
            Compiler.AddToBuiltPackagesCache(builtPackage);

            // Runnable dependencies are marked Preresolved, and signature dependencies are empty.
            // The signature holds only the name, so it matches the predicted one.
            return new Tuple<CompileCacheEntry, CompileSignature>(
                new CompileCacheEntry(
                    CompileState.Built,
                    targetDfir.CodeDependencies,
                    Enumerable.Empty<SignatureDependencyEntry>(),
                    targetDfir.RunnableExistenceDependencies.Select(dep =>
                        new RunnableExistenceDependencyEntry(dep, DependencyStatus.Preresolved)),
                    Enumerable.Empty<ExistenceDependency>(),
                    builtPackage.Token,
                    targetDfir.GetSemanticRevisionId()),
                new DynamicApiCompileSignature(targetDfir.Name));
        }

        /// <summary>
        /// Get a list of non-code dependencies (this includes both RunnableExistenceDependency and CodeDependency).
        /// This differs from Dfir.RunnableExistenceDependencies in two ways.
        /// 1) This contains non-code dependencies from _all_ children of targetDfir's ApiGroupNodes.
        /// 2) This contains code dependencies as well.
        /// </summary>
        IEnumerable<SpecAndQName> GetRuntimeDependencies(DfirRoot targetDfir)
        {
            // Runnable existence dependencies come first, then code dependencies. Duplicates
            // across the two lists are not removed.
            foreach (var red in targetDfir.RunnableExistenceDependencies)
            {
                yield return red.SpecAndQName;
            }
            foreach (var codeDep in targetDfir.CodeDependencies)
            {
                yield return codeDep.SpecAndQName;
            }
        }

        /// <inheritdoc />
        public override PropertyNodeInstanceTypeChecker PropertyNodeChecker => new PropertyNodeInstanceTypeChecker(node => false);

        #endregion
    }
}
