// Stand-in for the host framework's TargetDeployer: deploys built packages to a target.
namespace NationalInstruments.ExecutionFramework
{
    public abstract class TargetDeployer
    {
    }
}
