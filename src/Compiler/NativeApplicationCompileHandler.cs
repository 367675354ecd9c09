using System;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Component;
using NationalInstruments.MocCommon.Components.Compiler;
using NationalInstruments.MocCommon.Licensing;
using NationalInstruments.SourceModel;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Native target application compile handler that builds the application but not as an executable.
    /// The actual translation is performed by the derived classes, with the derived class
    /// determining whether or not this is a local or remote application
    /// </summary>
    public abstract class NativeApplicationCompileHandler : NativeComponentCompileHandler
    {
        // Distinguish specific type of error to allow highlighting in callers and prioritizing in sync process
        private const string LicenseErrorCategory = @"NationalInstruments.NativeTarget.Compiler.LocalNativeApplicationCompileHandler";

        /// <summary>
        /// The constructor for the CompileHandler
        /// </summary>
        /// <param name="parentCompiler">The parent compiler</param>
        /// <param name="scheduledActivityManager">scheduledActivityManager of the compiler</param>
        /// <param name="host">The composition Host</param>
        /// <param name="owningComponentInformationRetriever">object needed by the DfirRootCompileCoordinator to retrieve the top-level component given a member of the component</param>
        protected NativeApplicationCompileHandler(NativeTargetCompiler parentCompiler, IScheduledActivityManager scheduledActivityManager, ICompositionHost host, OwningComponentInformationRetriever owningComponentInformationRetriever)
            : base(parentCompiler, scheduledActivityManager, host, owningComponentInformationRetriever)
        {
        }

        /// <inheritdoc/>
        public override async Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(
            SpecAndQName specAndQName,
            DfirRoot targetDfir,
            CompileCancellationToken cancellationToken,
            ProgressToken progressToken,
            CompileThreadState compileThreadState)
        {
            // Messages of this category are cleared on every compile, so a license error from an
            // earlier run goes away once a license is active.
            targetDfir.MarkErrorCategoryChanged(LicenseErrorCategory);
            // Without an app builder license nothing is compiled; an error entry is returned with
            // a null signature.
            if (!Host.IsAppBuilderLicenseActivated())
            {
                // The dedicated category lets callers pick out and highlight the license error.
                var message = new DfirMessage(MessageSeverity.Error, LicenseErrorCategory, ComponentModelOfComputationUserMessage.MissingAppBuilderLicense);
                targetDfir.SetDfirMessage(message);

                return new Tuple<CompileCacheEntry, CompileSignature>(await this.ReflectErrorsAndCreateErrorCacheEntry(targetDfir, cancellationToken, progressToken, compileThreadState), null);
            }

            return await base.BackEndCompileAsyncCore(specAndQName, targetDfir, cancellationToken, progressToken, compileThreadState);
        }

        /// <inheritdoc/>
        public sealed override bool CanHandleThis(DfirRootRuntimeType runtimeType)
        {
            // Sealed, so derived local or remote handlers cannot widen this beyond application
            // components.
            return runtimeType == DfirRootRuntimeType.ApplicationComponentType;
        }
    }
}
