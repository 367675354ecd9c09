// Stand-in for the host framework's compiler: which code a target compiler generates.
namespace NationalInstruments.Compiler
{
    /// <summary>The kind of code a target's compiler generates.</summary>
    public enum CodeId
    {
        Win32Pentium = 1,
        Amd64 = 2,
        NativeTargetLavaX86 = 3,
        NativeTargetJitX64 = 4,
    }
}
