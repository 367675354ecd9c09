// Stand-in for the host framework's DisposableHolder: disposes what it holds unless it was released.
using System;

namespace NationalInstruments.Core
{
    public sealed class DisposableHolder<T> : IDisposable where T : class, IDisposable
    {
        public DisposableHolder(Func<T> create)
        {
            Value = create();
        }

        public T Value { get; private set; }

        /// <summary>Hands the value to the caller; the holder no longer disposes it.</summary>
        public T Release()
        {
            T value = Value;
            Value = null;
            return value;
        }

        public void Dispose()
        {
            Value?.Dispose();
            Value = null;
        }
    }
}
