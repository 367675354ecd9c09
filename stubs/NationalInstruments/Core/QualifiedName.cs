// Stand-in for the host framework's QualifiedName: a path of identifiers naming an item.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Core
{
    [Serializable]
    public sealed class QualifiedName : IEquatable<QualifiedName>
    {
        /// <summary>Separates identifiers in the text form.</summary>
        public const char Separator = '\\';

        public static readonly QualifiedName Empty = new QualifiedName();

        public QualifiedName()
        {
            Identifiers = new string[0];
        }

        public QualifiedName(string identifier)
        {
            Identifiers = new[] { identifier };
        }

        public QualifiedName(IEnumerable<string> identifiers)
        {
            Identifiers = identifiers.ToArray();
        }

        public IList<string> Identifiers { get; }

        /// <summary>The last identifier, or "" when there is none.</summary>
        public string Last => Identifiers.LastOrDefault() ?? string.Empty;

        public string First => Identifiers.FirstOrDefault() ?? string.Empty;

        public bool IsEmpty => Identifiers.Count == 0;

        /// <summary>The name without its last identifier.</summary>
        public QualifiedName BeginningSegment => new QualifiedName(Identifiers.Take(Math.Max(0, Identifiers.Count - 1)));

        /// <summary>The name as text that <see cref="Parse"/> reads back.</summary>
        public string ToEncodedString() => ToString();

        /// <summary>The name as the user sees it: its identifiers joined by dots.</summary>
        public string ToUserVisibleString() => string.Join(".", Identifiers);

        public static QualifiedName Join(params QualifiedName[] names) => new QualifiedName(names.SelectMany(n => n.Identifiers));

        public static QualifiedName Parse(string text) => new QualifiedName(text.Split(Separator));

        public bool Equals(QualifiedName other) => !ReferenceEquals(other, null) && Identifiers.SequenceEqual(other.Identifiers);

        /// <summary>Names are equal when their identifiers are.</summary>
        public static bool operator ==(QualifiedName left, QualifiedName right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(QualifiedName left, QualifiedName right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as QualifiedName);

        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => string.Join(Separator.ToString(), Identifiers);
    }
}
