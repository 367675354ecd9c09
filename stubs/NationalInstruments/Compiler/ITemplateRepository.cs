// Stand-in for the host framework's ITemplateRepository: hands out the DfirRoot of a VI template by name.
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public interface ITemplateRepository
    {
        /// <summary>A fresh DfirRoot of the template, or null when there is no such template.</summary>
        Task<DfirRoot> GetDfirRootAsync(QualifiedName templateName, Diagram callerDiagram, IReadOnlySymbolTable symbols, CompileCancellationToken cancellationToken);
    }
}
