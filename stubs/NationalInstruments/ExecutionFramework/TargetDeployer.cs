// Stand-in for the host framework's TargetDeployer: deploys built packages to a target.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>The built package of an identity, or null when none was built.</summary>
    public delegate IBuiltPackage GetBuiltPackage(IRuntimeEntityIdentity identity);

    /// <summary>The deployer of the target with the given identity.</summary>
    public delegate TargetDeployer GetTargetDeployer(string targetIdentity);

    public abstract class TargetDeployer
    {
    }
}
