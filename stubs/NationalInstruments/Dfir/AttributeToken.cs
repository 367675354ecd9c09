// Stand-in for the host framework's AttributeToken: a per-root attribute of type T on DFIR elements
// (nodes, terminals, data items); elements never set read as default(T).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace NationalInstruments.Dfir
{
    public class AttributeToken<T>
    {
        private readonly Dictionary<object, T> _values = new Dictionary<object, T>(ReferenceComparer.Instance);

        public AttributeToken(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public T GetAttribute(object element) => element != null && _values.TryGetValue(element, out var value) ? value : default(T);

        public void SetAttribute(object element, T value) => _values[element] = value;

        public T this[object element]
        {
            get { return GetAttribute(element); }
            set { SetAttribute(element, value); }
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
