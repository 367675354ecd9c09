// Stand-in for the runtime engine's managed wrapper: a point in a compiled VI's code, by number.
using System;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A point in a compiled VI's code, by number.</summary>
    public struct DebugIndex : IEquatable<DebugIndex>
    {
        public DebugIndex(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public bool Equals(DebugIndex other) => Value == other.Value;

        public override bool Equals(object obj) => obj is DebugIndex other && Equals(other);

        public override int GetHashCode() => Value;

        public static bool operator ==(DebugIndex left, DebugIndex right) => left.Equals(right);

        public static bool operator !=(DebugIndex left, DebugIndex right) => !left.Equals(right);

        public override string ToString() => Value.ToString();
    }
}
