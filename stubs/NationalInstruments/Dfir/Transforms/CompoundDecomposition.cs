// Stand-in for the host framework's CompoundDecomposition: runs its decomposition steps, in order, on the graph.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir.Plugin;

namespace NationalInstruments.Dfir.Transforms
{
    public class CompoundDecomposition : IAsyncDfirTransform
    {
        private readonly List<IDfirTransformBase> _steps;

        public CompoundDecomposition(DecomposeStrategy strategy, params IDfirTransformBase[] steps)
        {
            Strategy = strategy;
            _steps = steps.ToList();
        }

        public DecomposeStrategy Strategy { get; }

        public Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken) =>
            DfirTransformRunner.ExecuteAsync(_steps, dfirRoot, cancellationToken);
    }
}
