// Stand-in for the host framework's CodeDependency: an item whose code is linked into the dependent.
namespace NationalInstruments.Compiler
{
    public class CodeDependency
    {
        public SpecAndQName SpecAndQName { get; }
    }
}
