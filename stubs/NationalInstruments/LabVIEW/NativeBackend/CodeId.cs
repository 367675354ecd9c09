// Stand-in for the runtime engine's code generator: the code ids it can generate.
namespace NationalInstruments.LabVIEW.NativeBackend
{
    /// <summary>The code ids the runtime engine's code generator produces.</summary>
    public static class CodeId
    {
        public const NationalInstruments.Compiler.CodeId Win32Pentium = NationalInstruments.Compiler.CodeId.Win32Pentium;
        public const NationalInstruments.Compiler.CodeId Amd64 = NationalInstruments.Compiler.CodeId.Amd64;
    }
}
