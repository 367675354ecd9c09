// Stand-in for the host framework's NationalInstruments.PlatformFramework.Compilation namespace, which src/ imports but takes nothing from.
namespace NationalInstruments.PlatformFramework.Compilation
{
    internal static class NamespaceDoc
    {
    }
}
