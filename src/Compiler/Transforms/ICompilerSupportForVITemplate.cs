using NationalInstruments.Dfir;
using NationalInstruments.Core;
using NationalInstruments.Compiler;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// An interface that the compiler uses to provide access to core features of the compiler both templates and assorted transforms may require.
    /// </summary>
    public interface ICompilerSupportForVITemplate
    {
        /// <summary>
        /// Returns the Dataflow IR implementation (DfirRoot) contained in the VI Template instance.
        /// This function takes into account the given diagram litera
        /// </summary>
        /// <param name="templateVIName">Qualified name of the template VI for which the implementation needs to be returned.</param>
        /// <param name="diagram">VI Template diagram likely rewritten to take into account the caller diagram.</param>
        /// <returns>DfirRoot containing the implementation or null if it could not be created.</returns>
        Task<DfirRoot> GetImplementationAsync(QualifiedName templateVIName, Diagram diagram);

        /// <summary>
        /// Cancels the current compilation process.
        /// 
        /// This can be called at any time; once the call is made no processing should take place after
        /// the event of desire such as obtaining an implementation has been called.
        /// </summary>
        void CancelCompilation();
    }
}
