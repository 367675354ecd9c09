// Stand-in for the host framework's NationalInstruments.LVModel.Native.MocCoreTypes namespace, which src/ imports but takes no type from.
namespace NationalInstruments.LVModel.Native.MocCoreTypes
{
    /// <summary>Holds the namespace's documentation; the namespace exists for src/'s using directives.</summary>
    internal static class NamespaceDoc
    {
    }
}
