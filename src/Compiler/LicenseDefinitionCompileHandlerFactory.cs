/*
 * Registers, for any target keyword, a service factory whose service creates a
 * LicenseDefinitionCompileHandler on each Create call.
 */
using NationalInstruments.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// The exported part for the License Definition Compile Handler Factory
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
    [BindsToKeyword("AnyTarget")]
    public class LicenseDefinitionCompileHandlerFactoryFactory : EnvoyServiceFactory
    {
        /// <inheritdoc />
        protected override EnvoyService CreateService()
        {
            return Host.CreateInstance<LicenseDefinitionCompileHandlerFactory>();
        }
    }

    internal sealed class LicenseDefinitionCompileHandlerFactory : EnvoyService, ITargetCompileHandlerFactory
    {
        public TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
        {
            // The parent is passed without a cast to NativeTargetCompiler, so any
            // DelegatingTargetCompiler can host this handler.
            return new LicenseDefinitionCompileHandler(parent, scheduledActivityManager);
        }
    }
}
