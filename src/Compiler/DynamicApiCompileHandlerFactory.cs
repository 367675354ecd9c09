using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Exports the <see cref="DynamicApiCompileHandlerFactory"/> so that the <see cref="DynamicApiCompileHandler"/> is able to be instantiated when determining which CompileHandlers to run.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public class DynamicApiCompileHandlerFactoryFactory : EnvoyServiceFactory
    {
        /// <inheritdoc />
        protected override EnvoyService CreateService()
        {
            // Creates the handler factory only for the InProcessNativeDesktopTarget keyword.
            return new DynamicApiCompileHandlerFactory();
        }
    }

    /// <summary>
    /// Create a DynamicApiCompileHandler.
    /// </summary>
    public sealed class DynamicApiCompileHandlerFactory : EnvoyService, ITargetCompileHandlerFactory
    {
        /// <inheritdoc />
        public TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
        {
            // The parent must be a NativeTargetCompiler; any other type throws
            // InvalidCastException here.
            return new DynamicApiCompileHandler((NativeTargetCompiler)parent, scheduledActivityManager);
        }
    }
}
