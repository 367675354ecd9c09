// Stand-in for the host framework's IDfirTransform: a synchronous rewrite of a DFIR graph.
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public interface IDfirTransform : IDfirTransformBase
    {
        void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken);
    }
}
