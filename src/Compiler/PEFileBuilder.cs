using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.ComponentEditor.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core.IO;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Component;
using NationalInstruments.MocCommon.Components.Compiler;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Base of the builders of native component files. The executable data and the version
    /// resource go into every file; derived builders add their own resources.
    /// </summary>
    internal abstract class PEFileBuilder : FileBuilder
    {
        /// <summary>
        /// The id of the resource that holds the executable data.
        /// </summary>
        internal const int ExecutableDataResourceId = 1;

        /// <summary>
        /// The id of the version resource.
        /// </summary>
        internal const int VersionResourceId = 1;

        private readonly ComponentBuildResult _componentBuildResult;
        private readonly ICompositionHost _host;
        private readonly FileVersionInformationFlattener.FileType _fileType;

        protected PEFileBuilder(DfirRoot targetDfir, ComponentBuildResult componentBuildResult, ICompositionHost host, string extension, FileVersionInformationFlattener.FileType fileType)
        {
            TargetDfir = targetDfir;
            _componentBuildResult = componentBuildResult;
            _host = host;
            _fileType = fileType;
            var component = targetDfir.GetComponentRoot();
            OutputRelativeFilePath = (string.IsNullOrEmpty(component.OutputFileName) ? component.ComponentName : component.OutputFileName) + extension;
        }

        /// <summary>
        /// The component's root.
        /// </summary>
        protected DfirRoot TargetDfir { get; }

        /// <inheritdoc/>
        public override string OutputRelativeFilePath { get; }

        /// <inheritdoc/>
        protected override async Task BuildInternalAsync(string outputFolderPath, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
            var outputPath = LongPath.Combine(outputFolderPath, OutputRelativeFilePath);

            // Shared libraries the members call are copied beside the built file first, so the
            // executable data can name them by their relative paths.
            var sharedLibraryRelativePaths = _componentBuildResult.GetComponentMemberBuiltPackagesBottomUp()
                .OfType<NationalInstruments.ExecutionFramework.IDependsOnExternalFiles>()
                .SelectMany(package => package.CopyFiles(outputFolderPath))
                .Select(info => info.RelativePathToCopyTo)
                .ToList();

            var executableDataBuilder = _host.GetSharedExportedValue<IExecutableDataBuilder>();
            var executableData = executableDataBuilder.Build(TargetDfir.BuildSpec, _componentBuildResult, TargetDfir.BuildSpec.TargetName, sharedLibraryRelativePaths, cancellationToken);

            var component = TargetDfir.GetComponentRoot();
            var versionResource = new FileVersionInformationFlattener(component.FileVersionInformation, _fileType, LanguageCodes.CurrentUiCultureLanguageIdentifier).FlattenVsVersionInfo();

            // The file is created empty; the resource editor then writes the resources into it.
            using (LongPathFile.Open(outputPath, FileMode.Create, FileAccess.Write))
            {
            }
            var resourceEditor = new ResourceEditor(outputPath);
            resourceEditor.UpdateResource(ResourceEditor.ResourceType.RT_RCDATA, new System.IntPtr(ExecutableDataResourceId), LanguageCodes.NeutralLanguageIdentifier, executableData);
            resourceEditor.UpdateResource(ResourceEditor.ResourceType.RT_VERSION, new System.IntPtr(VersionResourceId), LanguageCodes.CurrentUiCultureLanguageIdentifier, versionResource);
            await BuildResourcesAsync(resourceEditor, outputFolderPath, cancellationToken);
            resourceEditor.Commit();
        }

        /// <summary>
        /// Adds the derived builder's resources and files.
        /// </summary>
        /// <param name="resourceEditor">The editor of the built file's resources.</param>
        /// <param name="outputFolderPath">The folder the component is built into.</param>
        /// <param name="cancellationToken">Cancels the build.</param>
        protected abstract Task BuildResourcesAsync(ResourceEditor resourceEditor, string outputFolderPath, CompileCancellationToken cancellationToken);
    }
}
