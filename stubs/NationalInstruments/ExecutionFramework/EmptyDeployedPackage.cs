// Stand-in for the host framework's EmptyDeployedPackage: a deployed package that put nothing on the target.
namespace NationalInstruments.ExecutionFramework
{
    public sealed class EmptyDeployedPackage : IDeployedPackage
    {
        public EmptyDeployedPackage(IRuntimeEntityIdentity identity)
        {
            DeployedPackageIdentity = identity;
        }

        public IRuntimeEntityIdentity DeployedPackageIdentity { get; }
    }
}
