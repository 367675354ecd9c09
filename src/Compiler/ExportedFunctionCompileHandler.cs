/*
 * Compile handler for roots of the built-component entry-point runtime type. It predicts a
 * signature from fixed arguments. Its back-end compile emits no code: it registers an empty built
 * package that refers to the component named in the root's attribute, and returns a successful
 * cache entry. Its property node checker accepts no instance type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using NationalInstruments.MocCommon.Components.Compiler;
using static NationalInstruments.MocCommon.Components.Compiler.ExportedFunctionCompileHelper;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Host process exported function compile handler.
    /// </summary>
    public sealed class ExportedFunctionCompileHandler : NativeTargetCompileHandler
    {
        /// <summary>
        /// Host process exported function compile handler.
        /// </summary>
        /// <param name="parent">The parent <see cref="TargetCompiler"/>.</param>
        /// <param name="scheduledActivityManager">The scheduled activity manager..</param>
        public ExportedFunctionCompileHandler(NativeTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
            : base(parent, scheduledActivityManager)
        {

        }

        /// <summary>
        /// Gets the <see cref="PropertyNodeInstanceTypeChecker"/> used for this target.
        /// </summary>
        public override PropertyNodeInstanceTypeChecker PropertyNodeChecker
        {
            get
            {
                // A new checker is built on each access. Its predicate returns false for every
                // instance type.
                return new PropertyNodeInstanceTypeChecker(
                    instanceType =>
                    {
                        // Host exported functions cannot contain LabVIEW-specific properties, such as generic properties.
                        return false;
                    });
            }
        }

        /// <inheritdoc/>
        public override bool CanHandleThis(DfirRootRuntimeType runtimeType)
        {
            // Only this single runtime type is handled, and BackEndCompileAsyncCore asserts the
            // same condition.
            return runtimeType == DfirModelTypes.BuiltGComponentEntryPointType;
        }

        /// <inheritdoc/>
        public override bool IsDefaultBuildSpecEager() => true;

        /// <inheritdoc/>
        public override CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature)
        {
            // The prediction uses a zero argument hash, no entry-point version and a void return.
            return ExportedFunctionCompileHelper.GenerateCompileSignature(targetDfir,
                argumentsHashCode: 0,
                entryPointVersion: null,
                isVoidReturn: true);
        }

        /// <inheritdoc/>
        public async override Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(SpecAndQName specAndQName, DfirRoot targetDfir, CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            Log.Assert(116674042u, CanHandleThis(targetDfir.RuntimeType), "Should not have been called for this build spec");
            // The root's entry-point attribute supplies both the component spec to reference and
            // the signature returned alongside the cache entry.
            var attribute = GetBuiltComponentEntryPointFunctionAttribute(targetDfir);
            var componentSpecAndQName = new List<SpecAndQName>();
            componentSpecAndQName.Add(attribute.ComponentSpecAndQName);
            var emptyBuiltPackage = new EmptyBuiltPackage(specAndQName, ExtendedQualifiedNameHelper.DfirRootNameToRuntimeString(Compiler.TargetName), componentSpecAndQName);
            // The empty package is cached on the parent compiler first, because the cache entry
            // built next stores that package's token.
            Compiler.AddToBuiltPackagesCache(emptyBuiltPackage);           
            // The entry is always successful. It carries the root's code and existence
            // dependencies, no signature dependencies, and the root's semantic revision id.
            return new Tuple<CompileCacheEntry, CompileSignature>(
                new CompileCacheEntry(CompileState.Successful, targetDfir.CodeDependencies, Enumerable.Empty<SignatureDependencyEntry>(),
                DependencyStatusUtilities.EvaluateStatusOfRunnableExistenceDependencies(targetDfir), targetDfir.ExistenceDependencies, emptyBuiltPackage.Token, SemanticRevisionIdHelper.GetSemanticRevisionId(targetDfir)), attribute.CompileSignature);
        }
    }
}
