using NationalInstruments.Compiler;
using NationalInstruments.Core;

using NationalInstruments.PlatformFramework;
using NationalInstruments.Restricted;
using NationalInstruments.Restricted.SourceModel.Envoys;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Service used to creaet the NativeTargetCompilerServices class
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IExternalCodeTarget))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public sealed class NativeTargetExternalCodeServiceInitialization : EnvoyServiceFactory
    {
        /// <summary>
        /// Create our specialized NativeTargetExternalCodeService - needsd for exported function support.
        /// </summary>
        protected override EnvoyService CreateService()
        {
            // The host creates the instance, so the service gets its composition imports instead
            // of being built with new.
            return Host.CreateInstance<NativeTargetExternalCodeService>();
        }
    }
}
