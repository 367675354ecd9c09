using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// A built VI once it is loaded into the runtime engine: the identity it was built for, the
    /// engine's reference to the loaded VI and the compiled front panel it was loaded with.
    /// </summary>
    public sealed class NativeVIDeployedPackage : IDeployedPackage
    {
        /// <summary>
        /// Creates the deployed package of a loaded VI.
        /// </summary>
        /// <param name="deployedPackageIdentity">The identity of the built package that was deployed.</param>
        /// <param name="deployedVI">The engine's reference to the loaded VI.</param>
        /// <param name="frontPanel">The compiled front panel the VI was loaded with.</param>
        public NativeVIDeployedPackage(IRuntimeEntityIdentity deployedPackageIdentity, VIReference deployedVI, string frontPanel)
        {
            DeployedPackageIdentity = deployedPackageIdentity;
            DeployedVI = deployedVI;
            FrontPanel = frontPanel;
        }

        /// <summary>
        /// The identity of the built package that was deployed.
        /// </summary>
        public IRuntimeEntityIdentity DeployedPackageIdentity { get; }

        /// <summary>
        /// The engine's reference to the loaded VI.
        /// </summary>
        public VIReference DeployedVI { get; }

        /// <summary>
        /// The compiled front panel the VI was loaded with.
        /// </summary>
        public string FrontPanel { get; }

        /// <summary>
        /// The panel of the loaded VI as the host's runtime panel takes it: the front panel copy XML with the data items.
        /// </summary>
        public INativeRuntimePanelInfo PanelInfo { get; set; }
    }
}
