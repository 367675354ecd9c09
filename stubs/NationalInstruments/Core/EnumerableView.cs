// Stand-in for the host framework's EnumerableView: a read-only view over a sequence.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Core
{
    public struct EnumerableView<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T> _items;

        public EnumerableView(IEnumerable<T> items)
        {
            _items = items ?? Enumerable.Empty<T>();
        }

        /// <summary>The items that match, as a view.</summary>
        public EnumerableView<T> Where(Func<T, bool> predicate) => new EnumerableView<T>(Enumerable.Where(this, predicate).ToList());

        public IEnumerator<T> GetEnumerator() => (_items ?? Enumerable.Empty<T>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
