using NationalInstruments.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// The exported part for the Application Compile Handler Factory
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public class LocalNativeApplicationCompileHandlerFactoryFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Creates an instance of the service factory to create desktop application handlers
        /// </summary>
        /// <returns>LocalApplicationCompileHandlerFactory</returns>
        protected override EnvoyService CreateService()
        {
            // Created with new instead of through the host, so the service gets no composition
            // imports; Host and AssociatedEnvoy are used later in Create.
            return new LocalNativeApplicationCompileHandlerFactory();
        }
    }

    internal sealed class LocalNativeApplicationCompileHandlerFactory : EnvoyService, ITargetCompileHandlerFactory
    {
        public TargetCompileHandler Create(DelegatingTargetCompiler parentCompiler, IScheduledActivityManager scheduledActivityManager)
        {
            // The retriever is scoped to the parent scope of the envoy this service is attached
            // to.
            return new LocalNativeApplicationCompileHandler((NativeTargetCompiler)parentCompiler, scheduledActivityManager, Host, new OwningComponentInformationRetriever(this.AssociatedEnvoy.ParentScope));
        }
    }
}
