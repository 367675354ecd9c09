// Stand-in for the host framework's IExecutionService: runs an item (compiling and deploying what it needs).
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.SourceModel.Envoys
{
    public interface IExecutionService
    {
        /// <summary>Asks the target to make executables for all clones of the document as the runtime makes them.</summary>
        void RegisterRequestForAllCloneExecutablesToBeCreated(ExecutionTarget target, string documentName);
    }
}
