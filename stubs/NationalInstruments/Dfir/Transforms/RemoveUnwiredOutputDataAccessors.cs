// Stand-in for the host framework's RemoveUnwiredOutputDataAccessors: removes data accessors that read a data item
// (control terminals) when nothing is wired to what they read.
using System.Linq;
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class RemoveUnwiredOutputDataAccessors : IDfirTransform
    {
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            foreach (var accessor in dfirRoot.GetAllNodes().OfType<DataAccessor>().ToList())
            {
                cancellationToken.ThrowIfCanceled();
                if (accessor.Terminal.Direction == Direction.Output && !accessor.Terminal.IsConnected)
                {
                    accessor.RemoveFromGraph();
                }
            }
        }
    }
}
