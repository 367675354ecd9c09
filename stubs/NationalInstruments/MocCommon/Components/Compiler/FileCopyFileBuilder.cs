// Stand-in for the host framework's FileCopyFileBuilder: a file builder that copies one file.
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.Compiler;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    public class FileCopyFileBuilder : FileBuilder
    {
        public FileCopyFileBuilder(string sourceFilePath, string outputRelativeFilePath)
        {
            SourceFilePath = sourceFilePath;
            OutputRelativeFilePath = outputRelativeFilePath;
        }

        public string SourceFilePath { get; }

        public override string OutputRelativeFilePath { get; }

        protected override Task BuildInternalAsync(string outputFolderPath, CompileCancellationToken cancellationToken)
        {
            cancellationToken?.ThrowIfCanceled();
            File.Copy(SourceFilePath, Path.Combine(outputFolderPath, OutputRelativeFilePath), true);
            return Task.FromResult(0);
        }
    }
}
