/*
 * Registers an envoy service factory under the in-process native desktop target keyword. It yields
 * a handler factory that builds one type compile handler for each compiler it is given, and passes
 * each handler the host's shared JSON type serializer.
 */
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    [ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public class NativeTypeCompileHandlerFactoryFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new NativeTypeCompileHandlerFactory();
        }
    }

    internal sealed class NativeTypeCompileHandlerFactory : EnvoyService, ITargetCompileHandlerFactory
    {
        public TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
        {
            // The cast throws InvalidCastException if the parent is not a NativeTargetCompiler.
            return new NativeTypeCompileHandler((NativeTargetCompiler)parent, scheduledActivityManager, Host.GetSharedExportedValue<IJsonTypeSerialization>());
        }
    }
}
