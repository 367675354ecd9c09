// Stand-in for the host framework's CompileState: how far the compile of an item got.
namespace NationalInstruments.Compiler
{
    public enum CompileState
    {
        NeedCompile,
        CompilerReserved,
        CompileFailed,
        BackEndCompiled,
        Compiled,
        Succeeded,
        Successful,
        Built,
        BuiltPackageReady,
    }
}
