// Stand-in for the host framework's version parsing (NationalInstruments.SourceModel.Persistence).
namespace NationalInstruments.SourceModel.Persistence
{
    public static class SchemaVersionExtensions
    {
        /// <summary>Parses a version tag such as "4.5.0f0".</summary>
        public static SchemaVersion Parse(this string versionText) => SchemaVersion.Parse(versionText);
    }
}
