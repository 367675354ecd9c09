// Stand-in for the host framework's source model Diagram (in a namespace of its own so it does not clash with the DFIR Diagram; see README): holds nodes and structures.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Linking;

namespace NationalInstruments.SourceModel.Diagramming
{
    /// <summary>A diagram: holds nodes and structures.</summary>
    public abstract class Diagram : Content
    {
        private readonly List<Element> _components = new List<Element>();

        protected Diagram(ContentId identifier)
            : base(identifier)
        {
        }

        public IEnumerable<Element> Components => _components;

        public override IEnumerable<Content> ContainedContent => _components.OfType<Content>();

        /// <summary>Puts <paramref name="content"/> on the diagram.</summary>
        public T Add<T>(T content) where T : Content
        {
            _components.Add(content);
            content.AttachTo(this);
            return content;
        }
    }
}
