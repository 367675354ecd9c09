// Stand-in for the host framework's BindingKeyword: the keyword that picks an item's definition kind and services.
using System;

namespace NationalInstruments.SourceModel
{
    public struct BindingKeyword : IEquatable<BindingKeyword>
    {
        public BindingKeyword(string keyword)
        {
            Keyword = keyword;
        }

        public string Keyword { get; }

        public static explicit operator BindingKeyword(string keyword) => new BindingKeyword(keyword);

        public bool Equals(BindingKeyword other) => Keyword == other.Keyword;

        public override bool Equals(object obj) => obj is BindingKeyword other && Equals(other);

        public override int GetHashCode() => Keyword?.GetHashCode() ?? 0;

        public override string ToString() => Keyword;
    }
}
