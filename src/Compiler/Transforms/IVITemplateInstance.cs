using NationalInstruments.Dfir;
using NationalInstruments.Restricted;
using NationalInstruments.NativeTarget.Compiler.Transforms;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Provides the information about the template instance and the template implementation.
    /// There is a single instance of IVITemplateInstance per FrontPanel.
    /// </summary>
    public interface IVITemplateInstance<in T> where T : Node
    {
        /// <summary>
        /// Returns the template's name
        /// </summary>
        string VITemplateNameString { get; }

        /// <summary>
        /// Checks whether the current context is valid using the current diagram (the primitive's parent).
        /// </summary>
        /// <param name="prim">Template instance node.</param>
        /// <param name="compilerSupport">An interface that the compiler uses to provide access to core features of the compiler
        /// both templates and assorted transforms may require</param>
        /// <returns>True if the current context is determined to be valid; false otherwise.</returns>
        bool IsValidState(T prim, ICompilerSupportForVITemplate compilerSupport);

        /// <summary>
        /// create and updates the dri root based on the context of the primitive's diagram.
        /// </summary>
        /// <param name="prim">Template instance node.</param>
        /// <param name="implementation">the current dfir root or null if it has not been created yet.</param>
        /// <returns>updated dfir root or new dfir root if root was null</returns>
        DfirRoot UpdateImplementation(T prim, DfirRoot implementation);
    }
}
