// Stand-in for the host framework's NationalInstruments.Pipeline namespace, which src/ names in usings
// but takes no members from; the type only makes the namespace exist.
namespace NationalInstruments.Pipeline
{
    public static class PipelineNamespace
    {
    }
}
