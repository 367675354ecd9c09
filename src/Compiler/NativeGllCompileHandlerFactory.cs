using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir.Component;
using NationalInstruments.SharedOnly.Compiler;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Factory Envoy Service that creates the <see cref="GllCompileHandler"/> for GLLs.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public class NativeGllCompileHandlerFactoryFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Factory of a factory: the handler factory is created here, so that it runs in this
        /// envoy's context and gets access to Host and AssociatedEnvoy.
        /// </summary>
        protected override EnvoyService CreateService()
        {
            return new GllCompileHandlerFactory();
        }
    }

    /// <summary>
    /// A factory to create GLL compile handlers.
    /// A FactoryFactory seems to be a necessary workaround because a typical compile handler factory
    /// can't compose itself into the parents scope.  
    /// </summary>
    internal sealed class GllCompileHandlerFactory : EnvoyService, ITargetCompileHandlerFactory
    {
        public TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
        {
            // The cast requires the parent to be a NativeTargetCompiler. Any other
            // DelegatingTargetCompiler throws an InvalidCastException.
            return new GllCompileHandler((NativeTargetCompiler)parent, scheduledActivityManager, Host, new OwningComponentInformationRetriever(AssociatedEnvoy.ParentScope));
        }
    }
}
