// Stand-in for the host framework's ITypePropagationImplementation: a node that works out its own terminal types.
using System.Threading.Tasks;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler.SemanticAnalysis
{
    public interface ITypePropagationImplementation
    {
        Task DoTypePropagationAsync(Node node, ITypePropagationAccessor typePropagationAccessor, CompileCancellationToken cancellationToken);
    }
}
