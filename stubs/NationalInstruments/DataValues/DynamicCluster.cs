// Stand-in for the host framework's DynamicCluster: a cluster value built from names and values.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataValues
{
    public class DynamicCluster : ICluster
    {
        private readonly object[] _values;

        public DynamicCluster(IEnumerable<string> names, IEnumerable<object> values)
        {
            Names = names.ToList().AsReadOnly();
            _values = values.ToArray();
        }

        public int Count => _values.Length;

        public IList<string> Names { get; }

        public object this[int index]
        {
            get { return _values[index]; }
            set { _values[index] = value; }
        }

        public override bool Equals(object obj) =>
            obj is DynamicCluster other && Names.SequenceEqual(other.Names) && _values.SequenceEqual(other._values);

        public override int GetHashCode() => _values.Length;

        public override string ToString() =>
            "{" + string.Join(", ", Names.Select((n, i) => n + "=" + _values[i])) + "}";
    }
}
