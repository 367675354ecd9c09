/*
 * Supplies the execution service for application components: the attributes bind this factory to a
 * component keyword and export it as a provider of IExecutionService.
 */
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Execution service between vi and built component
    /// </summary>
    [BindsToKeyword("ComponentBaseType_Application", "http://schemas.example/GComponent.xsd")]
    [ExportEnvoyServiceFactory(typeof(IExecutionService))]
    [Foundation.PreserveAttribute(AllMembers = true)]
    [BindOnTargeted]
    public sealed class ApplicationComponentExecutionServiceInitialization : EnvoyServiceFactory
    {
        /// <inheritdoc/>
        protected override EnvoyService CreateService()
        {
            // Each call asks the host for a new ApplicationComponentExecutionService rather than
            // reusing one.
            return Host.CreateInstance<ApplicationComponentExecutionService>();
        }
    }
}
