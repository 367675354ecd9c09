using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Transform that adds a strictly typed static VI reference to the block diagram
    /// for each reserve dependency of the VI.
    /// </summary>
    public class AddStaticVIReferencesForReserveDependencies : IAsyncDfirTransform
    {
        /// <summary>
        /// Executes the transform.
        /// </summary>
        /// <param name="dfirRoot">The root node to transform.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // One strictly typed static reference is added to the top-level block diagram for each
            // reserve dependency. With no dependencies the diagram is left unchanged.
            foreach (var reserveSignatureDependency in ReserveDependency.GetAllFromDfirRoot(dfirRoot))
            {
                // The runtime name, dependency and method type of each entry are passed on
                // unchanged, so the reference matches that dependency's signature.
                StaticVIReferenceNode.CreateStrictlyTypedFromSignatureDependency(
                    dfirRoot.BlockDiagram,
                    reserveSignatureDependency.RuntimeName,
                    reserveSignatureDependency.Dependency,
                    reserveSignatureDependency.MethodType);
            }

            return Core.AsyncHelpers.CompletedTask;
        }
    }
}
