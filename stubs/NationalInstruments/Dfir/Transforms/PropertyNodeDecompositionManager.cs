// Stand-in for the host framework's PropertyNodeDecompositionManager: the property node decompositions the host knows.
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace NationalInstruments.Dfir.Transforms
{
    [Export(typeof(PropertyNodeDecompositionManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PropertyNodeDecompositionManager
    {
        private readonly List<IPropertyNodeDecomposition> _decomposers = new List<IPropertyNodeDecomposition>();

        public IEnumerable<IPropertyNodeDecomposition> Decomposers => _decomposers;
    }
}
