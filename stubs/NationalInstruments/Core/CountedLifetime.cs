// Stand-in for the host framework's CountedLifetime: one count on a performance counter, held until disposed.
using System;

namespace NationalInstruments.Core
{
    public sealed class CountedLifetime : IDisposable
    {
        private PlatformPerformanceCounter _counter;
        private readonly int _index;

        public CountedLifetime(PlatformPerformanceCounter counter, int index, long newCount)
        {
            _counter = counter;
            _index = index;
            NewCount = newCount;
        }

        /// <summary>The counter's value once this count was added.</summary>
        public long NewCount { get; }

        public void Dispose()
        {
            _counter?.DecrementCounter(_index);
            _counter = null;
        }
    }
}
