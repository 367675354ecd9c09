// Stand-in for the host framework's NationalInstruments.SourceModel.Expressions namespace, which src/ imports but takes no type from.
namespace NationalInstruments.SourceModel.Expressions
{
    /// <summary>Holds the namespace's documentation; the namespace exists for src/'s using directives.</summary>
    internal static class NamespaceDoc
    {
    }
}
