using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    public abstract class PrimitiveDecomposition<T> : IVITemplateInstance<T> where T : Primitive
    {
        /// <summary>
        /// The gvi file (relative to SimulationRuntime/Templates)
        /// </summary>
        public abstract string VITemplateNameString { get; }

        protected abstract bool IsDecomposable(T prim);
        protected abstract bool IsValidSignature(T prim, ICompilerSupportForVITemplate compilerSupport);

        /// <summary>
        /// Modifies the given DfirRoot template if IsValidState returns true.
        /// </summary>
        public abstract DfirRoot UpdateImplementation(T prim, DfirRoot implementation);

        /// <summary>
        /// Returns true if the current state of the target PlugIn allows it to be decomposed.
        /// </summary>
        public bool IsValidState(T prim, ICompilerSupportForVITemplate compilerSupport)
        {
            if (!IsDecomposable(prim))
            {
                return false;
            }
            // A node that is decomposable but has a bad signature is a hard error: the node is
            // flagged and compilation is cancelled.
            if (!IsValidSignature(prim, compilerSupport))
            {
                VITemplateErrorSupport.CreateTypeSignatureError(prim);
                compilerSupport.CancelCompilation();
                // Reached only if CancelCompilation returns rather than throws.
                return false;
            }

            return true;
        }
    }
}
