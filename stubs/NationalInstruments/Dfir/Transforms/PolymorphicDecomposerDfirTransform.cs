// Stand-in for the host framework's PolymorphicDecomposerDfirTransform: turns polymorphic nodes into the nodes of
// their resolved instances, then runs the analysis given. The stand-in's nodes are resolved when made.
using System.Threading.Tasks;
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class PolymorphicDecomposerDfirTransform : IAsyncDfirTransform
    {
        private readonly IDfirTransformBase _analysis;

        public PolymorphicDecomposerDfirTransform(IDfirTransformBase analysis)
        {
            _analysis = analysis;
        }

        public Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken) =>
            DfirTransformRunner.ExecuteAsync(new[] { _analysis }, dfirRoot, cancellationToken);
    }
}
