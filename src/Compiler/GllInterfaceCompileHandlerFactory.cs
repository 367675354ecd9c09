using NationalInstruments.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// The exported part for the Gll interface Factory
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public class GllInterfaceCompileHandlerFactoryFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Creates a instance of the service factory to create GllInterface Handlers
        /// </summary>
        /// <returns>The GllInterfaceCompileHandlerFactory</returns>
        protected override EnvoyService CreateService()
        {
            // Created through the host so that the service's imports are satisfied by composition.
            return Host.CreateInstance<GllInterfaceCompileHandlerFactory>();
        }
    }

    internal sealed class GllInterfaceCompileHandlerFactory : EnvoyService, ITargetCompileHandlerFactory
    {
        public TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
        {
            // The cast throws InvalidCastException if the parent is not a NativeTargetCompiler;
            // binding to the in-process desktop target keyword is what keeps other compilers away.
            return new GllInterfaceCompileHandler((NativeTargetCompiler)parent, scheduledActivityManager);
        }
    }
}
