// Stand-in for the host framework's NationalInstruments.Shell namespace, which src/ imports but takes nothing from.
namespace NationalInstruments.Shell
{
    internal static class NamespaceDoc
    {
    }
}
