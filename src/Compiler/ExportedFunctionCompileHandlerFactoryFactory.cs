using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Factory for the host process exported function compile handler factory.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public class ExportedFunctionCompileHandlerFactoryFactory : EnvoyServiceFactory
    {
        /// <inheritdoc/>
        protected override EnvoyService CreateService()
        {
            // Binds the exported-function compile handler factory only to the in-process native
            // desktop target.
            return Host.CreateInstance<ExportedFunctionCompileHandlerFactory>();
        }
    }
}
