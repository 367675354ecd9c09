// Stand-in for the host framework's NationalInstruments.MocCommon.Components namespace, which src/ imports but takes nothing from.
namespace NationalInstruments.MocCommon.Components
{
    internal static class NamespaceDoc
    {
    }
}
