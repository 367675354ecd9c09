using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// A 'package' which represents the top level VI currently being debugged.  The function is that the front
    /// panel connects to debug targets assuming that the VI has already been deployed.  This is an abstraction
    /// mechanism, since the Execution Framework currently uses the deploy to machine co-ordinates to identify
    /// a debuggee, but NSF assumes that the target device and local machine are the same.  This allows us to
    /// bypass this mechanism while using the existing EF implementation.  This class has no other function.
    /// </summary>
    public sealed class SelfDeployedPackage : IDeployedPackage
    {
        /// <summary>
        /// This is the reference to the current VI which is already deployed and running
        /// </summary>
        /// <param name="runtimeEntityIdentity"></param>
        public SelfDeployedPackage(IRuntimeEntityIdentity runtimeEntityIdentity)
        {
            // The identity is stored exactly as passed, with no null check, so the front panel
            // treats this VI as already deployed.
            DeployedPackageIdentity = runtimeEntityIdentity;
        }
        /// <summary>
        /// This property is part of <see cref="IDeployedPackage"/> and is populated with the RuntimeEntityIdentity
        /// that was supplied in this class constructor.
        /// </summary>
        public IRuntimeEntityIdentity DeployedPackageIdentity { get; }
    }
}
