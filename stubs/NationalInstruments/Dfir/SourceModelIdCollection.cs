// Stand-in for the host framework's SourceModelIdCollection: the source model elements a DFIR element came from.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Dfir
{
    public class SourceModelIdCollection : IEnumerable<object>
    {
        private readonly List<object> _ids = new List<object>();

        public SourceModelIdCollection()
        {
        }

        public SourceModelIdCollection(IEnumerable<object> ids)
        {
            if (ids != null)
            {
                _ids.AddRange(ids);
            }
        }

        public static SourceModelIdCollection Empty => new SourceModelIdCollection();

        public int Count => _ids.Count;

        public void Add(object id)
        {
            if (!_ids.Contains(id))
            {
                _ids.Add(id);
            }
        }

        /// <summary>Adds the ids of <paramref name="other"/> that are not here yet, after the ones here.</summary>
        public void MergeWithInsertingAfter(IEnumerable<object> other)
        {
            foreach (var id in other ?? Enumerable.Empty<object>())
            {
                Add(id);
            }
        }

        public IEnumerator<object> GetEnumerator() => _ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => string.Join(",", _ids);
    }
}
