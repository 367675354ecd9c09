// Stand-in for the host framework's PriorityCriticalSection: an async lock; one holder at a time, in turn.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    public class PriorityCriticalSection
    {
        private static long _nextIdentifier;
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public PriorityCriticalSection()
        {
            UniqueIdentifier = Interlocked.Increment(ref _nextIdentifier);
        }

        /// <summary>Identifies the critical section in traces.</summary>
        public long UniqueIdentifier { get; }

        /// <summary>Waits until no one holds the section and takes it until the result is disposed.</summary>
        public async Task<IDisposable> WaitForTurnAsync()
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            return new Turn(_semaphore);
        }

        private sealed class Turn : IDisposable
        {
            private SemaphoreSlim _semaphore;

            public Turn(SemaphoreSlim semaphore)
            {
                _semaphore = semaphore;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _semaphore, null)?.Release();
            }
        }
    }
}
