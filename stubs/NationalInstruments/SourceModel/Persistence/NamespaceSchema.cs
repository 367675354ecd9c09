// Stand-in for the host framework's XML namespace schema (NationalInstruments.SourceModel.Persistence.NamespaceSchema).
using System.Reflection;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>
    /// The schema of one XML namespace: its current version and the oldest version it still reads.
    /// </summary>
    public abstract class NamespaceSchema
    {
        protected NamespaceSchema(Assembly assembly)
        {
            Assembly = assembly;
        }

        /// <summary>The assembly that owns the namespace.</summary>
        public Assembly Assembly { get; }

        /// <summary>The version files are written with.</summary>
        public SchemaVersion Version { get; protected set; }

        /// <summary>The oldest file version this schema can still read.</summary>
        public SchemaVersion OldestCompatibleVersion { get; protected set; }

        public abstract string FeatureSetName { get; }

        public abstract string NamespaceName { get; }

        /// <summary>
        /// A file of <paramref name="fileVersion"/> can be read when it lies between the oldest
        /// compatible version and the current version (both included).
        /// </summary>
        public bool CanRead(SchemaVersion fileVersion) =>
            OldestCompatibleVersion <= fileVersion && fileVersion <= Version;
    }
}
