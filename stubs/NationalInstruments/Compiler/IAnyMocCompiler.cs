// Stand-in for the host framework's IAnyMocCompiler: gets the target DFIR of any item by name.
using System.Threading.Tasks;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public interface IAnyMocCompiler
    {
        /// <summary>The DfirRoot of the item, or null when it cannot be had.</summary>
        Task<DfirRoot> GetTargetDfirAsync(SpecAndQName specAndQName, CompileCancellationToken cancellationToken, ProgressToken progressToken, string reason);
    }
}
