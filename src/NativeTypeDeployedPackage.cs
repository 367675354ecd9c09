using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// A built class or typedef once it is loaded into the runtime engine.
    /// </summary>
    public sealed class NativeTypeDeployedPackage : IDeployedPackage
    {
        /// <summary>
        /// Creates the deployed package of a loaded class.
        /// </summary>
        /// <param name="deployedPackageIdentity">The identity of the built package that was deployed.</param>
        public NativeTypeDeployedPackage(IRuntimeEntityIdentity deployedPackageIdentity)
        {
            DeployedPackageIdentity = deployedPackageIdentity;
        }

        /// <summary>
        /// The identity of the built package that was deployed.
        /// </summary>
        public IRuntimeEntityIdentity DeployedPackageIdentity { get; }
    }
}
