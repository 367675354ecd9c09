// Stand-in for the host framework's BuiltPackageToken: identifies one built package in a compiler's package cache.
using System;

namespace NationalInstruments.ExecutionFramework
{
    [Serializable]
    public struct BuiltPackageToken : IEquatable<BuiltPackageToken>
    {
        public BuiltPackageToken(long value)
        {
            Value = value;
        }

        public long Value { get; }

        /// <summary>Whether the token names a package (the default token names none).</summary>
        public bool IsValid => Value != 0;

        public bool Equals(BuiltPackageToken other) => Value == other.Value;

        public override bool Equals(object obj) => obj is BuiltPackageToken other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
