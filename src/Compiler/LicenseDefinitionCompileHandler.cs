/*
 * Back-end compile for license definition DFIR roots. Both the normal compile and the error path
 * create a LicenseBuiltPackage, add it to the compiler's built-package cache, and wrap its token
 * in a standard cache entry marked Succeeded. The compile signature depends only on the root's
 * name, so the predicted signature and the one produced by compiling match for the same name.
 */
using System;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Back-end compilation for LicenseDefinition Dfir roots.
    /// </summary>
    public class LicenseDefinitionCompileHandler : TargetCompileHandler
    {
        /// <summary>
        /// Initializes a new instance of the LicenseDefinitionCompileHandler class.
        /// </summary>
        /// <param name="compiler">Compiler to use</param>
        /// <param name="scheduledActivityManager"><see cref="IScheduledActivityManager"/> of the parent</param>
        public LicenseDefinitionCompileHandler(DelegatingTargetCompiler compiler, IScheduledActivityManager scheduledActivityManager)
            : base(compiler, scheduledActivityManager)
        {
        }

        /// <inheritdoc />
        public override async Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(
            SpecAndQName specAndQName,
            DfirRoot targetDfir,
            CompileCancellationToken cancellationToken,
            ProgressToken progressToken,
            CompileThreadState compileThreadState)
        {
            // Guards that the root is a LicenseDefinitionType; other runtime types belong to other
            // handlers.
            Log.Assert(116674042, CanHandleThis(targetDfir.RuntimeType), "Should not have been called for this build spec");

            // The package must be in the cache before the cache entry is built, since the entry
            // refers to it by its token.
            LicenseBuiltPackage builtPackage = CreateLicensePackageAndAddToCache(specAndQName);

            // The state is always Succeeded and the signature dictionary is empty, so no
            // dependency signatures are recorded for license roots.
            var compileCacheEntry = await this.Compiler.CreateStandardCompileCacheEntryFromDfirRootAsync(
                CompileState.Succeeded,
                targetDfir,
                new Dictionary<ExtendedQualifiedName, CompileSignature>(),
                builtPackage.Token,
                cancellationToken,
                progressToken,
                compileThreadState,
                true);
            // Built from the name alone, so it equals what PredictCompileSignatureCore returns for
            // this root.
            var compileSignature = new LicenseDefinitionCompileSignature(targetDfir.Name);

            return new Tuple<CompileCacheEntry, CompileSignature>(compileCacheEntry, compileSignature);
        }

        private LicenseBuiltPackage CreateLicensePackageAndAddToCache(SpecAndQName specAndQName)
        {
            // The target identity is the compiler's target name as a string, and the package
            // declares no dependencies.
            LicenseBuiltPackage builtPackage = new LicenseBuiltPackage(
                specAndQName,
                this.Compiler.TargetName.ToString(),
                Enumerable.Empty<SpecAndQName>());

            // Each call adds a new package; the normal compile and the error path both go through
            // here.
            this.Compiler.AddToBuiltPackagesCache(builtPackage);

            return builtPackage;
        }

        /// <inheritdoc />
        public override bool CanHandleThis(DfirRootRuntimeType runtimeType)
        {
            return runtimeType == DfirRootRuntimeType.LicenseDefinitionType;
        }

        /// <inheritdoc />
        public override bool IsDefaultBuildSpecEager()
        {
            return true;
        }

        /// <inheritdoc />
        public override CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature)
        {
            // No previous signature or DFIR content is consulted, only the name, so renaming a
            // license definition is what changes its signature.
            return new LicenseDefinitionCompileSignature(targetDfir.Name);
        }

        /// <inheritdoc />
        public override async Task<CompileCacheEntry> CreateErrorCacheEntryAsync(
           DfirRoot dfirRoot,
            CompileCancellationToken cancellationToken,
            ProgressToken progressToken,
            CompileThreadState compileThreadState,
            bool throwIfObsoleteSignaturesFound)
        {
            // Even the error path produces a license package and a cache entry marked Succeeded,
            // matching the normal compile except for the caller's obsolete-signature flag.
            LicenseBuiltPackage builtPackage = CreateLicensePackageAndAddToCache(dfirRoot.SpecAndQName);

            var compileCacheEntry = await this.Compiler.CreateStandardCompileCacheEntryFromDfirRootAsync(
                CompileState.Succeeded,
                dfirRoot,
                new Dictionary<ExtendedQualifiedName, CompileSignature>(),
                builtPackage.Token,
                cancellationToken,
                progressToken,
                compileThreadState,
                throwIfObsoleteSignaturesFound);

            return compileCacheEntry;
        }
    }
}
