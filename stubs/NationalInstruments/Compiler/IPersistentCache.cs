// Stand-in for the host framework's IPersistentCache: the compile cache of a project.
using System;

namespace NationalInstruments.Compiler
{
    public interface IPersistentCache
    {
        /// <summary>The cache entries by item.</summary>
        DependenciesCache DependenciesCache { get; }

        /// <summary>Takes the cache's lock until the result is disposed.</summary>
        IDisposable AcquireWriteLock();
    }
}
