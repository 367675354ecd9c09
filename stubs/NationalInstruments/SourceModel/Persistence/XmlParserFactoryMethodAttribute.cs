// Stand-in for the host framework's parser factory marker (NationalInstruments.SourceModel.Persistence).
using System;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>Marks a static method that creates the element of one XML name from an IElementCreateInfo.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class XmlParserFactoryMethodAttribute : Attribute
    {
        public XmlParserFactoryMethodAttribute(string elementName, string namespaceName)
        {
            ElementName = elementName;
            NamespaceName = namespaceName;
        }

        public string ElementName { get; }

        public string NamespaceName { get; }
    }
}
