// Stand-in for the host framework's ContentId: the identifier of a source model element within its document.
using System;
using System.Globalization;

namespace NationalInstruments.Linking
{
    /// <summary>Identifies a source model element within its document; compared by its text.</summary>
    [Serializable]
    public struct ContentId : IEquatable<ContentId>
    {
        public ContentId(string value)
        {
            Value = value ?? string.Empty;
        }

        public string Value { get; }

        public bool IsEmpty => string.IsNullOrEmpty(Value);

        public static explicit operator ContentId(uint identifier) => new ContentId(identifier.ToString(CultureInfo.InvariantCulture));

        public bool Equals(ContentId other) => (Value ?? string.Empty) == (other.Value ?? string.Empty);

        public override bool Equals(object obj) => obj is ContentId other && Equals(other);

        public override int GetHashCode() => (Value ?? string.Empty).GetHashCode();

        public override string ToString() => Value ?? string.Empty;
    }
}
