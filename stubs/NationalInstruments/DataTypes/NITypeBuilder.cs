// Stand-in for the host framework's NITypeBuilder: the base of the type builders.
namespace NationalInstruments.DataTypes
{
    public abstract class NITypeBuilder
    {
        /// <summary>Makes the type that was defined.</summary>
        public abstract NIType CreateType();

        private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>> _attributes =
            new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>>();

        /// <summary>Gives the type being built attribute <paramref name="name"/> (kept with the type when <paramref name="persist"/>).</summary>
        public void AddAttribute(string name, object value, bool persist)
        {
            _attributes.Add(new System.Collections.Generic.KeyValuePair<string, object>(name, value));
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
