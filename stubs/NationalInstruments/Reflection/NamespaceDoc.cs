// Stand-in for the host framework's NationalInstruments.Reflection namespace, which src/ imports but takes nothing from.
namespace NationalInstruments.Reflection
{
    internal static class NamespaceDoc
    {
    }
}
