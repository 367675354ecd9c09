using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Base class for Nodes, but not necessarily just primitives (Paintbrsuh)
    /// </summary>
    public abstract class NodeDecomposition<T> : IVITemplateInstance<T> where T : Node
    {
        /// <summary>
        /// The gvi file (relative to SimulationRuntime/Templates)
        /// </summary>
        public abstract string VITemplateNameString { get; }

        protected abstract bool IsDecomposable(T node);
        protected abstract bool IsValidSignature(T node, ICompilerSupportForVITemplate compilerSupport);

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
            // Unlike the primitive version, no error message is attached here, because a general
            // Node has no primitive resource to report against.
            if (!IsValidSignature(prim, compilerSupport))
            {
                compilerSupport.CancelCompilation();
                return false;
            }

            return true;
        }
    }
}
