// Stand-in for the host framework's compile information: an item's cache entry and signature after its compile.
namespace NationalInstruments.Compiler
{
    public class CompileInformation
    {
        public CompileInformation(CompileCacheEntry compileCacheEntry, CompileSignature compileSignature)
        {
            CompileCacheEntry = compileCacheEntry;
            CompileSignature = compileSignature;
        }

        public CompileCacheEntry CompileCacheEntry { get; }

        public CompileSignature CompileSignature { get; }
    }
}
