// Stand-in for the host framework's SignatureDependencyEntry: a dependency's signature as recorded in a cache entry.
namespace NationalInstruments.Compiler
{
    public class SignatureDependencyEntry
    {
        public SignatureDependencyEntry(SpecAndQName specAndQName, CompileSignature compileSignature, DependencyStatus status)
        {
            SpecAndQName = specAndQName;
            CompileSignature = compileSignature;
            Status = status;
        }

        public SpecAndQName SpecAndQName { get; }

        public CompileSignature CompileSignature { get; }

        public DependencyStatus Status { get; }
    }
}
