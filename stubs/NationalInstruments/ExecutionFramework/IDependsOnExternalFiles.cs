// Stand-in for the host framework's IDependsOnExternalFiles: a built package whose deploy copies files.
using System.Collections.Generic;

namespace NationalInstruments.ExecutionFramework
{
    public interface IDependsOnExternalFiles
    {
        /// <summary>Copies the files into <paramref name="destinationDirectory"/> and describes them.</summary>
        IEnumerable<ExternalFileDependencyInfo> CopyFiles(string destinationDirectory);
    }
}
