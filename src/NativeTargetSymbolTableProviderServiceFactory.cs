/*
 * Creates the NativeTargetSymbolTableProviderService for envoys bound to the
 * InProcessNativeDesktopTarget keyword. It builds the service with Host.CreateInstance rather than
 * with new.
 */
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Factory that creates the <see cref="NativeTargetSymbolTableProviderService"/>.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(NativeTargetSymbolTableProviderService))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public class NativeTargetSymbolTableProviderServiceFactory : EnvoyServiceFactory
    {
        #region Overrides
        /// <inheritdoc/>
        protected override EnvoyService CreateService()
        {
            return Host.CreateInstance<NativeTargetSymbolTableProviderService>();
        }
        #endregion
    }
}
