// Stand-in for the host framework's ILockedSourceFile: a source file of the project, held open for editing.
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.SourceModel
{
    public interface ILockedSourceFile
    {
        /// <summary>The envoy of the file's item.</summary>
        Envoy Envoy { get; }
    }
}
