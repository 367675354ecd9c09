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
    /// Builds the shared library (GLL) of a component: the executable data of its compiled members
    /// and its version resource.
    /// </summary>
    internal sealed class PEGllFileBuilder : PEFileBuilder
    {
        /// <summary>
        /// Constructs the builder.
        /// </summary>
        /// <param name="targetDfir">The GLL's root.</param>
        /// <param name="componentBuildResult">The build results of the GLL's members.</param>
        /// <param name="host">The composition host that exports the executable data builder.</param>
        public PEGllFileBuilder(DfirRoot targetDfir, ComponentBuildResult componentBuildResult, ICompositionHost host)
            : base(targetDfir, componentBuildResult, host, ".gll", FileVersionInformationFlattener.FileType.VFT_DLL)
        {
        }

        /// <inheritdoc/>
        protected override Task BuildResourcesAsync(ResourceEditor resourceEditor, string outputFolderPath, CompileCancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
