// Stand-in for the host framework's Disposable: a base class implementing the dispose pattern once.
using System;

namespace NationalInstruments.Core
{
    public abstract class Disposable : IDisposable
    {
        /// <summary>Whether Dispose has run.</summary>
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            DisposeManagedResources();
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases what the object holds; runs once.</summary>
        protected virtual void DisposeManagedResources()
        {
        }

        /// <summary>Throws once the object is disposed.</summary>
        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
