// Stand-in for the host framework's ExtendedQualifiedName: a qualified name within a component.
using System;
using NationalInstruments.Core;

namespace NationalInstruments.Linking
{
    [Serializable]
    public sealed class ExtendedQualifiedName : IEquatable<ExtendedQualifiedName>
    {
        /// <summary>The component name of a name that belongs to no component.</summary>
        public const string NoComponent = "";

        public static readonly ExtendedQualifiedName Empty = new ExtendedQualifiedName(QualifiedName.Empty, NoComponent);

        private ExtendedQualifiedName(QualifiedName name, string componentName)
        {
            Name = name ?? QualifiedName.Empty;
            ComponentName = componentName ?? NoComponent;
        }

        private ExtendedQualifiedName(QualifiedName name, string componentName, string extraInfo, ContentId contentId, string subpartId)
            : this(name, componentName)
        {
            ExtraInfo = extraInfo ?? string.Empty;
            ContentId = contentId;
            SubpartId = subpartId ?? string.Empty;
        }

        public QualifiedName Name { get; }

        public string ComponentName { get; }

        /// <summary>The id of the source model element the name comes from (0: none).</summary>
        public long SourceModelId { get; }

        /// <summary>The identifier, within the document, of the element the name stands for (empty: the document).</summary>
        public ContentId ContentId { get; }

        /// <summary>True for a name that names nothing.</summary>
        public bool IsEmpty => Name.IsEmpty && string.IsNullOrEmpty(ComponentName) && ContentId.IsEmpty;

        /// <summary>The part of the element the name stands for (empty: the whole).</summary>
        public string SubpartId { get; } = string.Empty;

        /// <summary>Extra information about the name (empty: none).</summary>
        public string ExtraInfo { get; } = string.Empty;

        /// <summary>The name of a definition <paramref name="name"/> in component <paramref name="componentName"/>.</summary>
        public static ExtendedQualifiedName CreateDefinitionName(QualifiedName name, string componentName) => new ExtendedQualifiedName(name, componentName);

        /// <summary>The name of the element <paramref name="contentId"/> (its part <paramref name="subpartId"/>) in the document <paramref name="name"/>.</summary>
        public static ExtendedQualifiedName CreateName(QualifiedName name, string componentName, string extraInfo, ContentId contentId, string subpartId) =>
            new ExtendedQualifiedName(name, componentName, extraInfo, contentId, subpartId);

        public bool Equals(ExtendedQualifiedName other) => !(other is null) && Name.Equals(other.Name) && ComponentName == other.ComponentName;

        public override bool Equals(object obj) => Equals(obj as ExtendedQualifiedName);

        public static bool operator ==(ExtendedQualifiedName left, ExtendedQualifiedName right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ExtendedQualifiedName left, ExtendedQualifiedName right) => !(left == right);

        public override int GetHashCode() => Name.GetHashCode() ^ ComponentName.GetHashCode();

        /// <summary>Whether the name is set (not empty).</summary>
        public bool HasNonDefaultValue() => !Name.IsEmpty;

        public override string ToString() => string.IsNullOrEmpty(ComponentName) ? Name.ToString() : ComponentName + ExtendedQualifiedNameHelper.ComponentSeparator + Name;
    }
}
