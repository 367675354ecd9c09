// Stand-in for the host framework's sequence helpers (ForEach, Zip into pairs, ToEnumerable and the like).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments
{
    public static class EnumerableExtensions
    {
        /// <summary>True when the sequence has more than <paramref name="count"/> items.</summary>
        public static bool HasMoreThan<T>(this IEnumerable<T> items, int count)
        {
            foreach (var item in items)
            {
                if (--count < 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>Runs <paramref name="action"/> on each item, one after another.</summary>
        public static async Task ForEachAsync<T>(this IEnumerable<T> items, Func<T, Task> action)
        {
            foreach (var item in items)
            {
                await action(item);
            }
        }
    

        /// <summary>The items of both sequences paired in order, as long as the shorter one lasts.</summary>
        public static IEnumerable<KeyValuePair<T1, T2>> Zip<T1, T2>(this IEnumerable<T1> first, IEnumerable<T2> second)
        {
            using (var e1 = first.GetEnumerator())
            using (var e2 = second.GetEnumerator())
            {
                while (e1.MoveNext() && e2.MoveNext())
                {
                    yield return new KeyValuePair<T1, T2>(e1.Current, e2.Current);
                }
            }
        }

        /// <summary>A sequence of the one item.</summary>
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>Adds the pairs whose keys the dictionary does not hold yet.</summary>
        public static void AddRangeIfNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            foreach (var pair in pairs)
            {
                if (!dictionary.ContainsKey(pair.Key))
                {
                    dictionary.Add(pair.Key, pair.Value);
                }
            }
        }
    }
}
