// Stand-in for the host framework's Disposable: a base class that disposes its managed resources once.
using System;

namespace NationalInstruments.Core
{
    public abstract class Disposable : IDisposable
    {
        public bool IsDisposed { get; private set; }

        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            DisposeManagedResources();
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases what the object holds; called once, by the first Dispose.</summary>
        protected virtual void DisposeManagedResources()
        {
        }
    }
}
