// Stand-in for the host framework's export of namespace schemas (NationalInstruments.SourceModel.Persistence).
using System;
using System.ComponentModel.Composition;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>Exports a <see cref="NamespaceSchema"/> with its namespace name and version as metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ParsableNamespaceSchemaAttribute : ExportAttribute
    {
        public ParsableNamespaceSchemaAttribute(string namespaceName, string version)
            : base(typeof(NamespaceSchema))
        {
            NamespaceName = namespaceName;
            Version = version;
        }

        public string NamespaceName { get; }

        public string Version { get; }
    }
}
