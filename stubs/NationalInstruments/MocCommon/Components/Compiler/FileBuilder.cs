// Stand-in for the host framework's FileBuilder: the base of file builders; makes the file's folder, then builds it.
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.Compiler;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    public abstract class FileBuilder : IFileBuilder
    {
        public abstract string OutputRelativeFilePath { get; }

        public async Task BuildAsync(string outputFolderPath, CompileCancellationToken cancellationToken)
        {
            var directory = Path.GetDirectoryName(Path.Combine(outputFolderPath, OutputRelativeFilePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            await BuildInternalAsync(outputFolderPath, cancellationToken);
        }

        /// <summary>Writes the file; its folder exists.</summary>
        protected abstract Task BuildInternalAsync(string outputFolderPath, CompileCancellationToken cancellationToken);
    }
}
