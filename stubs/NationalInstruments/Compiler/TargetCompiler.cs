// Stand-in for the host framework's TargetCompiler: the compiler of a target, as reached from a build spec.
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public abstract class TargetCompiler
    {
        /// <summary>The DfirRoot of the VI template <paramref name="templateName"/>, from <paramref name="templateRepository"/>.</summary>
        public virtual Task<DfirRoot> GetSimulationTemplateDfirRootAsync(ITemplateRepository templateRepository, QualifiedName templateName, Diagram diagram, CompileCancellationToken cancellationToken) =>
            templateRepository.GetDfirRootAsync(templateName, diagram, ReadOnlySymbolTable.Empty, cancellationToken);
    }
}
