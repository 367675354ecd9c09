// Stand-in for the host framework's exposed property (NationalInstruments.DynamicProperties.PropertySymbol).
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.DynamicProperties
{
    /// <summary>A named property of an element type with its accessors and serializer.</summary>
    public sealed class PropertySymbol
    {
        private static readonly List<PropertySymbol> _symbols = new List<PropertySymbol>();
        private readonly Action<object, object> _setter;

        private PropertySymbol(Type ownerType, string name, Func<object, object> getter, Action<object, object> setter, PropertySerializer serializer, object defaultValue)
        {
            OwnerType = ownerType;
            Name = name;
            _setter = setter;
            Serializer = serializer;
            DefaultValue = defaultValue;
        }

        public Type OwnerType { get; }

        public string Name { get; }

        public PropertySerializer Serializer { get; }

        public object DefaultValue { get; }

        public void SetValue(object owner, object value) => _setter(owner, value);

        public static PropertySymbol Register(Type ownerType, string name, Func<object, object> getter, Action<object, object> setter, PropertySerializer serializer, object defaultValue)
        {
            var symbol = new PropertySymbol(ownerType, name, getter, setter, serializer, defaultValue);
            lock (_symbols)
            {
                _symbols.Add(symbol);
            }
            return symbol;
        }

        /// <summary>The symbols exposed by <paramref name="type"/> and its base types.</summary>
        public static IReadOnlyList<PropertySymbol> GetSymbols(Type type)
        {
            lock (_symbols)
            {
                return _symbols.Where(s => s.OwnerType.IsAssignableFrom(type)).ToList();
            }
        }
    }
}
