// Stand-in for the host framework's SingleFileDeployedPackage: a file put on the target.
namespace NationalInstruments.ExecutionFramework
{
    public sealed class SingleFileDeployedPackage : IDeployedPackage
    {
        public SingleFileDeployedPackage(IRuntimeEntityIdentity identity, string targetFilePath)
        {
            DeployedPackageIdentity = identity;
            TargetFilePath = targetFilePath;
        }

        public IRuntimeEntityIdentity DeployedPackageIdentity { get; }

        /// <summary>Where the file is on the target.</summary>
        public string TargetFilePath { get; }
    }
}
