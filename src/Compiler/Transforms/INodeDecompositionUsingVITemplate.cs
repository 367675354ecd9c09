using NationalInstruments.Compiler;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Defines an extension to standard Node Decompositions, through support for VI Templates. Because VI templates are another method
    /// for a dependency injection of implementation, this interface expose some extra information from the implementation injected.
    /// </summary>
    public interface INodeDecompositionUsingVITemplate : IAsyncDfirTransform
    {
        /// <summary>
        /// The name of the VI template that implements the node transformation.
        /// </summary>
        string DecompositionName { get; }
    }
}
