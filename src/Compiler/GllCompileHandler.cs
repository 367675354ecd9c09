using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Component;
using NationalInstruments.MocCommon.Components.Compiler;
using NationalInstruments.MocCommon.Licensing;
using NationalInstruments.PlatformFramework.Compilation;
using NationalInstruments.SharedOnly.Compiler;
using NationalInstruments.SourceModel;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Compiles an LV as a GLL.
    /// </summary>
    public sealed class GllCompileHandler : NativeComponentCompileHandler
    {
        internal readonly string TransformCategory = typeof(GllCompileHandler).FullName;
        /// <summary>
        /// Both license errors are reported under this category, which is separate from
        /// TransformCategory.
        /// </summary>
        private const string LicenseErrorCategory = "NationalInstruments.NativeTarget.Compiler.GllCompileHandler";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">The native compiler that invokes this compile handler.</param>
        /// <param name="scheduledActivityManager">The scheduler used by the native compiler.</param>
        /// <param name="host">A composition host, typically an application envoy's host. For GLLs, this will
        /// always be a part of the application envoy.</param>
        public GllCompileHandler(NativeTargetCompiler parent, IScheduledActivityManager scheduledActivityManager, Composition.ICompositionHost host, OwningComponentInformationRetriever owningComponentInformationRetriever)
            : base(parent, scheduledActivityManager, host, owningComponentInformationRetriever)
        {
        }

        public override async Task<System.Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(SpecAndQName specAndQName, DfirRoot targetDfir, CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            // Marks the category as changed before the checks, so license errors from an earlier
            // compile are reconsidered.
            DfirMessageHelper.MarkErrorCategoryChanged(targetDfir, LicenseErrorCategory);

            bool errorsWhileVerifyingGllCompileRequirements = false;
            // Both licenses are checked before returning, so the user sees every missing license
            // at once.
            if (!LicenseCheckerHelpers.IsAppBuilderLicenseActivated(Host))
            {
                DfirMessage missingAppBuilderLicenseMessage = new DfirMessage(MessageSeverity.Error, LicenseErrorCategory, ComponentModelOfComputationUserMessage.MissingAppBuilderLicense);
                DfirMessageHelper.SetDfirMessage(targetDfir, missingAppBuilderLicenseMessage);
                errorsWhileVerifyingGllCompileRequirements = true;
            }

            if (!LicenseCheckerHelpers.IsEarlyAccessLicenseActivated(Host))
            {
                DfirMessage missingAppBuilderLicenseMessage = new DfirMessage(MessageSeverity.Error, LicenseErrorCategory, ComponentModelOfComputationUserMessage.MissingGllEarlyAccessLicense);
                DfirMessageHelper.SetDfirMessage(targetDfir, missingAppBuilderLicenseMessage);
                errorsWhileVerifyingGllCompileRequirements = true;
            }

            // On failure the base back-end compile is skipped entirely, and an error cache entry
            // with no signature is returned in its place.
            if (errorsWhileVerifyingGllCompileRequirements)
            {
                var errorCacheEntry = await ReflectErrorsAndCreateErrorCacheEntry(targetDfir, cancellationToken, progressToken, compileThreadState);
                return new System.Tuple<CompileCacheEntry, CompileSignature>(errorCacheEntry, null);
            }

            return await base.BackEndCompileAsyncCore(specAndQName, targetDfir, cancellationToken, progressToken, compileThreadState);
        }

        /// <summary>
        /// Semantically analyzes the compiled exported members. 
        /// </summary>
        /// <param name="targetDfir">The final <see cref="DfirRoot"/> at this stage of the compilation process.</param>
        /// <param name="componentBuildResult">The build results.</param>
        protected override void SemanticallyAnalyzeMemberBuildResults(DfirRoot targetDfir, ComponentBuildResult componentBuildResult)
        {
            // Reports per exported member. A member can receive both errors, the always-inlined
            // one and the class one.
            DfirMessageHelper.MarkErrorCategoryChanged(targetDfir, TransformCategory);
            var dfirRootForComponents = targetDfir.GetComponentRoot();
            foreach (var exportedMember in dfirRootForComponents.EnumerateExportedMembers())
            {
                SetDfirMessageIfExportedMemberIsInlinedVI(exportedMember, componentBuildResult);
                SetDfirMessageIfExportedMemberIsClass(exportedMember, componentBuildResult);
            }  
        }

        /// <inheritdoc/>
        public override bool CanHandleThis(DfirRootRuntimeType runtimeType)
        {
            return runtimeType == DfirRootRuntimeType.GllType;
        }

        /// <summary>
        /// Gets the file builder used to create the final GLL.
        /// </summary>
        /// <param name="targetDfir">A <see cref="DfirRoot"/>. targetDfir has all outward facing functions converted to the C calling ABI.</param>
        /// <param name="componentBuildResult">The component build information after singly compiling the entire set of modules represented by the <paramref name="targetDfir"/>.</param>
        protected override IEnumerable<IFileBuilder> CreateFileBuilders(DfirRoot targetDfir, ComponentBuildResult componentBuildResult)
        {
            return new PEGllFileBuilder(targetDfir, componentBuildResult, Host).ToEnumerable();
        }

        private void SetDfirMessageIfExportedMemberIsClass(ComponentMember exportedMember, ComponentBuildResult componentBuildResult)
        {
            // The indexer assumes that every exported member has an entry in CompileInformation.
            if (componentBuildResult.CompileInformation[exportedMember.ExtendedQualifiedName].CompileSignature
                .SignatureType.IsClass())
            {
                DfirMessageHelper.SetDfirMessage(exportedMember, ComponentModelOfComputationUserMessages.CreateDfirErrorForComponentErrorCode(ComponentModelOfComputationUserMessage.GLLCannotExportClass, TransformCategory));
            }
        }

        private void SetDfirMessageIfExportedMemberIsInlinedVI(ComponentMember exportedMember, ComponentBuildResult componentBuildResult)
        {
            if (componentBuildResult.CompileInformation[exportedMember.ExtendedQualifiedName].CompileSignature.ShouldAlwaysInline)
            {
                DfirMessageHelper.SetDfirMessage(exportedMember, ComponentModelOfComputationUserMessages.CreateDfirErrorForComponentErrorCode(ComponentModelOfComputationUserMessage.MemberFunctionCannotBeExported, TransformCategory));
            }
        }
    }
}
