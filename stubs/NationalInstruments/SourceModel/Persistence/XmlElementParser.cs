// Stand-in for the host framework's XML parser (NationalInstruments.SourceModel.Persistence): finds
// element factories by their XmlParserFactoryMethod attributes and creates elements from XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>Creates elements from XML through the factories of the given assemblies.</summary>
    public sealed class XmlElementParser
    {
        private readonly ICompositionHost _host;
        private readonly Dictionary<XName, MethodInfo> _factories = new Dictionary<XName, MethodInfo>();

        public XmlElementParser(ICompositionHost host, params Assembly[] assemblies)
        {
            _host = host;
            foreach (MethodInfo method in assemblies.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly)))
            {
                foreach (XmlParserFactoryMethodAttribute attribute in method.GetCustomAttributes<XmlParserFactoryMethodAttribute>())
                {
                    _factories[XName.Get(attribute.ElementName, attribute.NamespaceName)] = method;
                }
            }
        }

        /// <summary>
        /// Creates the element for <paramref name="xml"/> and satisfies its imports. Throws
        /// <see cref="XmlParserException"/> when no factory knows the name or the XML is malformed.
        /// </summary>
        public Element Parse(XElement xml)
        {
            if (!_factories.TryGetValue(xml.Name, out MethodInfo factory))
            {
                throw new XmlParserException($"No element factory for {xml.Name}.");
            }
            Element element;
            try
            {
                element = (Element)factory.Invoke(null, new object[] { new ElementCreateInfo(_host, xml) });
            }
            catch (TargetInvocationException ex) when (ex.InnerException is FormatException)
            {
                throw new XmlParserException($"Malformed element {xml.Name}: {ex.InnerException.Message}", ex.InnerException);
            }
            _host.SatisfyImports(element);
            return element;
        }
    }
}
