// Stand-in for the host framework's IDeployedPackage: a built package once deployed to a target.
namespace NationalInstruments.ExecutionFramework
{
    public interface IDeployedPackage
    {
        IRuntimeEntityIdentity DeployedPackageIdentity { get; }
    }
}
