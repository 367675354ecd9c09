// Stand-in for the host framework's DecompositionTransformResult: the nodes a decomposition made.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Dfir.Transforms
{
    public class DecompositionTransformResult
    {
        public DecompositionTransformResult(IEnumerable<Node> newNodes)
        {
            NewNodes = newNodes.ToList();
        }

        public IList<Node> NewNodes { get; }
    }
}
