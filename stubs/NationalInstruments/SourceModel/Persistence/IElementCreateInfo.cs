// Stand-in for the host framework's element create info (NationalInstruments.SourceModel.Persistence.IElementCreateInfo).
using System.Xml.Linq;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>What an element factory is given: when parsing, the XML of the element.</summary>
    public interface IElementCreateInfo
    {
        /// <summary>The element's XML; null for a new element.</summary>
        XElement XmlElement { get; }
    }
}
