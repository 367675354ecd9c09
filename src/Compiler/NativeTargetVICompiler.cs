using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Transforms;
using NationalInstruments.NativeTarget.Compiler.Transforms;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
	/// <summary>
	/// Provides services for creating a compile handler for the Native VI target.
	/// </summary>
	[ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
	[BindsToKeyword("InProcessNativeDesktopTarget")]
	public class NativeVICompileHandlerFactoryFactory : EnvoyServiceFactory
	{
		/// <inheritDoc/>
		protected override EnvoyService CreateService()
		{
			// This factory is bound by keyword to the in-process desktop native target only.
			return new NativeVICompileHandlerFactory();
		}
	}

	/// <summary>
	/// Provides services for creating a compile handler for the Native VI target.
	/// </summary>
	public sealed class NativeVICompileHandlerFactory : EnvoyService, ITargetCompileHandlerFactory
	{
		/// <inheritDoc/>
		public TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
		{
			// The cast throws InvalidCastException unless the parent is a NativeTargetCompiler.
			// The template repository and numeric profiler are fetched with the OrDefault
			// variants, so the handler may receive null for either when no export exists. The
			// other three services are fetched without a default.
			return new NativeVICompileHandler((NativeTargetCompiler)parent, scheduledActivityManager,
			Host.GetSharedExportedValue<IJsonTypeSerialization>(),
			Host.GetSharedExportedValue<PropertyNodeDecompositionManager>(),
			Host.GetSharedExportedValueOrDefault<ITemplateRepository>(),
			Host.GetSharedExportedValueOrDefault<INumericProfiler>(),
			Host.GetSharedExportedValue<NativeMethodCallPreambleDfirTransformManager>());
		}
	}
}
