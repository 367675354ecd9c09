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
    /// Builds the executable of a desktop application: the executable data of its compiled members
    /// (from the <see cref="IExecutableDataBuilder"/>), its icon and its version resource go into the
    /// executable through a <see cref="ResourceEditor"/>, and its configuration entries go into an
    /// .ini file beside it.
    /// </summary>
    internal sealed class PEApplicationFileBuilder : PEFileBuilder
    {
        /// <summary>
        /// Constructs the builder.
        /// </summary>
        /// <param name="targetDfir">The application's root.</param>
        /// <param name="componentBuildResult">The build results of the application's members.</param>
        /// <param name="host">The composition host that exports the executable data builder.</param>
        public PEApplicationFileBuilder(DfirRoot targetDfir, ComponentBuildResult componentBuildResult, ICompositionHost host)
            : base(targetDfir, componentBuildResult, host, ".exe", FileVersionInformationFlattener.FileType.VFT_APP)
        {
        }

        /// <inheritdoc/>
        protected override async Task BuildResourcesAsync(ResourceEditor resourceEditor, string outputFolderPath, CompileCancellationToken cancellationToken)
        {
            var component = TargetDfir.GetComponentRoot();
            if (!string.IsNullOrEmpty(component.IconFilePath))
            {
                new WindowsIconManipulator(component.IconFilePath).AddIconResourceIntoApplicationExcutableFile(resourceEditor);
            }

            var iniSections = component.ConfigurationEntries.Select(section => new IniSection(section.Key, section.Value));
            var iniRelativeFilePath = Path.ChangeExtension(OutputRelativeFilePath, ".ini");
            await new ApplicationConfigurationFileBuilder(iniRelativeFilePath, iniSections).BuildAsync(outputFolderPath, cancellationToken);
        }
    }
}
