// Stand-in for the host framework's IFileBuilder: makes one output file of a component build.
using System.Threading.Tasks;
using NationalInstruments.Compiler;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    public interface IFileBuilder
    {
        /// <summary>Where the file goes, relative to the output folder.</summary>
        string OutputRelativeFilePath { get; }

        /// <summary>Writes the file under <paramref name="outputFolderPath"/>.</summary>
        Task BuildAsync(string outputFolderPath, CompileCancellationToken cancellationToken);
    }
}
