// Stand-in for the host framework's source model Structure (in a namespace of its own so it does not clash with the DFIR Structure; see README): a node that holds diagrams.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SourceModel.Diagramming
{
    /// <summary>A node that holds diagrams (loops, case and sequence structures).</summary>
    public class Structure : Node
    {
        private readonly List<NestedDiagram> _nestedDiagrams = new List<NestedDiagram>();

        public IEnumerable<NestedDiagram> NestedDiagrams => _nestedDiagrams;

        public bool IsLastNestedDiagram(NestedDiagram diagram) => diagram != null && _nestedDiagrams.LastOrDefault() == diagram;
    }
}
