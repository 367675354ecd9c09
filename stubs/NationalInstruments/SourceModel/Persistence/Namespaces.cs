// Stand-in for the host framework's XML namespace names (NationalInstruments.SourceModel.Persistence.Namespaces).
namespace NationalInstruments.SourceModel.Persistence
{
    public static class Namespaces
    {
        /// <summary>The namespace of the host framework's own elements (projects, user settings).</summary>
        public const string PlatformFramework = "urn:host-framework:project";
    }
}
