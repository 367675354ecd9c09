// Stand-in for the host framework's ITypePropagationAccessor: what type propagation offers a node.
namespace NationalInstruments.Compiler.SemanticAnalysis
{
    public interface ITypePropagationAccessor
    {
    }
}
