// Stand-in for the host framework's NationalInstruments.MocCommon.Execution namespace, which src/ imports but takes no type from.
namespace NationalInstruments.MocCommon.Execution
{
    /// <summary>Holds the namespace's documentation; the namespace exists for src/'s using directives.</summary>
    internal static class NamespaceDoc
    {
    }
}
