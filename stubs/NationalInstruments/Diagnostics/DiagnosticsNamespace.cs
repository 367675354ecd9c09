// Stand-in for the host framework's NationalInstruments.Diagnostics namespace, which src/ names in usings
// but takes no members from; the type only makes the namespace exist.
namespace NationalInstruments.Diagnostics
{
    public static class DiagnosticsNamespace
    {
    }
}
