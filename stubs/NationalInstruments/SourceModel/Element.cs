// Stand-in for the host framework's model element (NationalInstruments.SourceModel.Element).
using System;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel
{
    /// <summary>A model element: an XML element name and the properties it exposes for persistence.</summary>
    public abstract class Element
    {
        public virtual string Name { get; set; }

        /// <summary>The XML element name this element is persisted under; null for elements not persisted alone.</summary>
        public virtual XName XmlElementName => null;

        /// <summary>
        /// Applies the create info: each property the element's types expose is set from the XML
        /// attribute of the same name, when the create info carries XML.
        /// </summary>
        public void Init(IElementCreateInfo elementCreateInfo)
        {
            XElement xml = elementCreateInfo?.XmlElement;
            if (xml == null)
            {
                return;
            }
            for (Type type = GetType(); type != typeof(object); type = type.BaseType)
            {
                // The property symbols are static fields; make sure they are registered.
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            foreach (PropertySymbol symbol in PropertySymbol.GetSymbols(GetType()))
            {
                XAttribute attribute = xml.Attribute(symbol.Name);
                if (attribute != null)
                {
                    symbol.SetValue(this, symbol.Serializer.Deserialize(attribute.Value));
                }
            }
        }

        /// <summary>Exposes a property of <typeparamref name="T"/> for persistence.</summary>
        public static PropertySymbol ExposeStaticProperty<T>(
            string name,
            Func<T, object> getter,
            Action<T, object> setter,
            PropertySerializer serializer,
            object defaultValue)
            where T : Element
        {
            return PropertySymbol.Register(typeof(T), name, e => getter((T)e), (e, v) => setter((T)e, v), serializer, defaultValue);
        }
    }
}
