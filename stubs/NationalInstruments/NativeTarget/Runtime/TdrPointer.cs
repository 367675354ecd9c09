// Stand-in for the runtime engine's managed wrapper: a handle to a type description in the engine.
using System;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A handle to a type description (TDR) kept by the runtime engine.</summary>
    public struct TdrPointer : IEquatable<TdrPointer>
    {
        /// <summary>No type.</summary>
        public static readonly TdrPointer NullTdr = new TdrPointer(IntPtr.Zero);

        public TdrPointer(IntPtr value)
        {
            Value = value;
        }

        /// <summary>The engine's handle.</summary>
        public IntPtr Value { get; }

        public bool IsNull() => Value == IntPtr.Zero;

        public bool Equals(TdrPointer other) => Value == other.Value;

        public override bool Equals(object obj) => obj is TdrPointer other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public static bool operator ==(TdrPointer left, TdrPointer right) => left.Equals(right);

        public static bool operator !=(TdrPointer left, TdrPointer right) => !left.Equals(right);
    }
}
