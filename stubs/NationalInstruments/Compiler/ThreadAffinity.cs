// Stand-in for the host framework's ThreadAffinity: where a compiled function may run.
namespace NationalInstruments.Compiler
{
    public enum ThreadAffinity
    {
        Standard,
        AnyThread,
        NoAffinity,
        NormalExecutionSystem,
    }
}
