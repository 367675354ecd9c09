// Stand-in for the host framework's sequence helpers (ForEach and the like).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments
{
    public static class EnumerableExtensions
    {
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
    }
}
