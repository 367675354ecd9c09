// Stand-in for the runtime engine's managed wrapper: a signal of a compiled VI, by number.
using System;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A signal of a compiled VI, by number.</summary>
    public struct SignalIndex : IEquatable<SignalIndex>
    {
        public SignalIndex(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public bool Equals(SignalIndex other) => Value == other.Value;

        public override bool Equals(object obj) => obj is SignalIndex other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();
    }
}
