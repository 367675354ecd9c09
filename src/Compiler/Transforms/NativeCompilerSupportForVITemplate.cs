using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.SourceModel;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Compiler support for VI templates
    /// </summary>
    public class NativeCompilerSupportForVITemplate : ICompilerSupportForVITemplate
    {
        internal NativeCompilerSupportForVITemplate(ITemplateRepository templateRepository)
        {
            _templateRepository = templateRepository;
        }

        /// <summary>
        /// Gets and caches the DfirRoot of the implementation defined by the user.
        /// </summary>
        public Task<DfirRoot> GetImplementationAsync(QualifiedName templateVIName, Diagram diagram)
        {
            // A fresh cancellation token is used, so cancellation of the surrounding compile does
            // not stop the template load.
            return diagram.DfirRoot.BuildSpec.TargetCompiler.GetSimulationTemplateDfirRootAsync(_templateRepository, templateVIName, diagram, new CompileCancellationToken());
        }

        /// <summary>
        /// Cancels the compilation
        /// </summary>
        public void CancelCompilation()
        {
            // The cancel here is not discriptive,
            // but this should really never happen -
            // it's a best-effort decomposition.
            throw new TargetCompileAbortedDueToErrorException("Unexpected node decomposition error.");
        }

        /// <summary>
        /// Repository searched for template files; it is passed through on every lookup.
        /// </summary>
        private readonly ITemplateRepository _templateRepository;
    }
}
