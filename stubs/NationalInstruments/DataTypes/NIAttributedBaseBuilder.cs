// Stand-in for the host framework's NIAttributedBaseBuilder: the base of every builder, which gives the type
// (or member) being built its attributes.
using System.Collections.Generic;

namespace NationalInstruments.DataTypes
{
    public abstract class NIAttributedBaseBuilder
    {
        private readonly List<KeyValuePair<string, object>> _attributes = new List<KeyValuePair<string, object>>();

        /// <summary>Makes the type (or member) that was defined.</summary>
        public abstract NIType CreateType();

        /// <summary>Gives the type being built attribute <paramref name="name"/> (kept with the type when <paramref name="persist"/>).</summary>
        public void AddAttribute(string name, object value, bool persist)
        {
            _attributes.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>The built type with the attributes added to the builder.</summary>
        internal NIType WithAttributes(NIType type)
        {
            foreach (var attribute in _attributes)
            {
                type = type.WithAttribute(attribute.Key, attribute.Value);
            }
            return type;
        }
    }
}
