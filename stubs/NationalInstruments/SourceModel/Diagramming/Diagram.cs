// Stand-in for the host framework's source model Diagram (in a namespace of its own so it does not clash with the DFIR Diagram; see README): holds nodes and structures.
using System.Collections.Generic;

namespace NationalInstruments.SourceModel.Diagramming
{
    /// <summary>A diagram: holds nodes and structures.</summary>
    public abstract class Diagram : Content
    {
        private readonly List<Element> _components = new List<Element>();

        public IEnumerable<Element> Components => _components;
    }
}
