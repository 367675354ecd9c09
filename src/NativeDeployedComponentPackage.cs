using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// A built component once it is deployed: the identity it was built for and the engine's token
    /// for the loaded component (-1 when the engine does not hold the component).
    /// </summary>
    public sealed class NativeDeployedComponentPackage : IDeployedPackage
    {
        /// <summary>
        /// Creates the deployed package of a component.
        /// </summary>
        /// <param name="deployedPackageIdentity">The identity of the built package that was deployed.</param>
        /// <param name="componentToken">The engine's token for the loaded component.</param>
        public NativeDeployedComponentPackage(IRuntimeEntityIdentity deployedPackageIdentity, ExecutableComponentToken componentToken)
        {
            DeployedPackageIdentity = deployedPackageIdentity;
            ComponentToken = componentToken;
        }

        /// <summary>
        /// The identity of the built package that was deployed.
        /// </summary>
        public IRuntimeEntityIdentity DeployedPackageIdentity { get; }

        /// <summary>
        /// The engine's token for the loaded component.
        /// </summary>
        public ExecutableComponentToken ComponentToken { get; }
    }
}
