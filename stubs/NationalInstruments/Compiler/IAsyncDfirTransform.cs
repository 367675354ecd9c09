// Stand-in for the host framework's IAsyncDfirTransform: an asynchronous rewrite of a DFIR graph.
using System.Threading.Tasks;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public interface IAsyncDfirTransform : IDfirTransformBase
    {
        Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken);
    }
}
