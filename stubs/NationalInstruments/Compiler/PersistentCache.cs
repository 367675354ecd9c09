// Stand-in for the host framework's persistent compile cache, kept in memory.
using System;
using System.Threading;

namespace NationalInstruments.Compiler
{
    public class PersistentCache : IPersistentCache
    {
        private readonly object _lock = new object();

        public DependenciesCache DependenciesCache { get; } = new DependenciesCache();

        public IDisposable AcquireWriteLock()
        {
            Monitor.Enter(_lock);
            return new Releaser(_lock);
        }

        private sealed class Releaser : IDisposable
        {
            private object _lock;

            public Releaser(object lockObject)
            {
                _lock = lockObject;
            }

            public void Dispose()
            {
                if (_lock != null)
                {
                    Monitor.Exit(_lock);
                    _lock = null;
                }
            }
        }
    }
}
