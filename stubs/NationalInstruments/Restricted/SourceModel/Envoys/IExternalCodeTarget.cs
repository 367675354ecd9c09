// Stand-in for the host framework's IExternalCodeTarget: a target's service that reads what shared libraries export.
using System.Collections.Generic;

namespace NationalInstruments.Restricted.SourceModel.Envoys
{
    public interface IExternalCodeTarget
    {
        /// <summary>The functions the library exports: each exported (decorated) name with its plain name.</summary>
        IReadOnlyDictionary<string, string> GetExportedFunctions(string libraryPath);
    }
}
