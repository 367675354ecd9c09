// Stand-in for the host framework's EnumerableHelper.
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    public static class EnumerableHelper
    {
        /// <summary>A sequence of the one item.</summary>
        public static IEnumerable<T> ToEnumerable<T>(T item)
        {
            yield return item;
        }
    }
}
