// Stand-in for the host framework's NationalInstruments.Compiler.Types namespace, which src/ imports but takes no type from.
namespace NationalInstruments.Compiler.Types
{
    /// <summary>Holds the namespace's documentation; the namespace exists for src/'s using directives.</summary>
    internal static class NamespaceDoc
    {
    }
}
