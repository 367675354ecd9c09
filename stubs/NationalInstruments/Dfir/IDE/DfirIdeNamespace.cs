// Stand-in for the host framework's NationalInstruments.Dfir.IDE namespace, which src/ names in usings
// but takes no members from; the type only makes the namespace exist.
namespace NationalInstruments.Dfir.IDE
{
    public static class DfirIdeNamespace
    {
    }
}
