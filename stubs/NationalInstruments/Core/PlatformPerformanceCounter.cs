// Stand-in for the host framework's PlatformPerformanceCounter: a set of named counters kept in memory.
using System.Collections.Generic;
using System.Threading;

namespace NationalInstruments.Core
{
    public class PlatformPerformanceCounter
    {
        private readonly List<string> _names = new List<string>();
        private long[] _values = new long[0];

        public PlatformPerformanceCounter(string categoryName)
        {
            CategoryName = categoryName;
        }

        public string CategoryName { get; }

        public bool IsRegistered { get; private set; }

        /// <summary>Adds a counter and returns its index.</summary>
        public int AddCounter(string name, string description)
        {
            lock (_names)
            {
                _names.Add(name);
                var values = new long[_names.Count];
                _values.CopyTo(values, 0);
                _values = values;
                return _names.Count - 1;
            }
        }

        /// <summary>Adds a counter shown in overviews and returns its index.</summary>
        public int AddOverviewCounter(string name, string description) => AddCounter(name, description);

        public void Register() => IsRegistered = true;

        public void SetCounterValue(int index, long value) => Interlocked.Exchange(ref _values[index], value);

        public long IncrementCounter(int index) => Interlocked.Increment(ref _values[index]);

        public long DecrementCounter(int index) => Interlocked.Decrement(ref _values[index]);

        /// <summary>Raises the counter to <paramref name="value"/> when that is higher.</summary>
        public void UpdateMaxCounter(int index, long value)
        {
            long current;
            while (value > (current = Interlocked.Read(ref _values[index])))
            {
                if (Interlocked.CompareExchange(ref _values[index], value, current) == current)
                {
                    return;
                }
            }
        }

        /// <summary>Counts one up now and down again when the result is disposed.</summary>
        public CountedLifetime CountLifetime(int index) => new CountedLifetime(this, index, IncrementCounter(index));
    }
}
