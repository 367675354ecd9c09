// Stand-in for the runtime engine's managed wrapper: a handle to an engine context.
using System;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A handle to a context of the runtime engine (the space VIs are loaded into).</summary>
    public struct NativeLVContext : IEquatable<NativeLVContext>
    {
        /// <summary>No context.</summary>
        public static readonly NativeLVContext NullContext = new NativeLVContext(IntPtr.Zero);

        public NativeLVContext(IntPtr value)
        {
            Value = value;
        }

        /// <summary>The engine's handle.</summary>
        public IntPtr Value { get; }

        /// <summary>True for the null context.</summary>
        public bool IsNull() => Value == IntPtr.Zero;

        public bool Equals(NativeLVContext other) => Value == other.Value;

        public override bool Equals(object obj) => obj is NativeLVContext other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public static bool operator ==(NativeLVContext left, NativeLVContext right) => left.Equals(right);

        public static bool operator !=(NativeLVContext left, NativeLVContext right) => !left.Equals(right);

        public override string ToString() => Value.ToString();
    }
}
