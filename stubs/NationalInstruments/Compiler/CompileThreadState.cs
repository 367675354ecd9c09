// Stand-in for the host framework's CompileThreadState: per-compile profiling state, forked for parallel work.
namespace NationalInstruments.Compiler
{
    public class CompileThreadState
    {
        public ForkedCompileThreadState Fork() => new ForkedCompileThreadState(this);
    }
}
