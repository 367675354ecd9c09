// Stand-in for the host framework's NationalInstruments.Restricted.SourceModel.Envoys namespace, which src/ imports but takes no type from.
namespace NationalInstruments.Restricted.SourceModel.Envoys
{
    /// <summary>Holds the namespace's documentation; the namespace exists for src/'s using directives.</summary>
    internal static class NamespaceDoc
    {
    }
}
