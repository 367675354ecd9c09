// Stand-in for the host framework's NationalInstruments.LabVIEW.Compiler.Interfaces namespace, which src/ imports but takes nothing from.
namespace NationalInstruments.LabVIEW.Compiler.Interfaces
{
    internal static class NamespaceDoc
    {
    }
}
