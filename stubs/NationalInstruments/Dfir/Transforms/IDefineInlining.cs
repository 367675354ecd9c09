// Stand-in for the host framework's IDefineInlining: decides whether a call is inlined into its caller.
namespace NationalInstruments.Dfir.Transforms
{
    public interface IDefineInlining
    {
        bool ShouldInline(MethodCall caller);
    }
}
