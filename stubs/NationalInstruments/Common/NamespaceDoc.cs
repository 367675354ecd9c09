// Stand-in for the host framework's NationalInstruments.Common namespace, which src/ imports but takes nothing from.
namespace NationalInstruments.Common
{
    internal static class NamespaceDoc
    {
    }
}
