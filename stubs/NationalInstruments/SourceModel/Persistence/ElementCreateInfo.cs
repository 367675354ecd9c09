// Stand-in for the host framework's element create info (NationalInstruments.SourceModel.Persistence).
using System.Xml.Linq;
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel.Persistence
{
    public sealed class ElementCreateInfo : IElementCreateInfo
    {
        public ElementCreateInfo(ICompositionHost host, XElement xmlElement)
        {
            Host = host;
            XmlElement = xmlElement;
        }

        public ICompositionHost Host { get; }

        public XElement XmlElement { get; }
    }
}
