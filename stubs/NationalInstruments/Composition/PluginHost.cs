// Stand-in for the host's part that joins the plug-in: it composes the plug-in's assembly with the host
// framework (CompositionHost), opens a project and hands out the envoy of the target, whose services come
// from the plug-in's EnvoyServiceFactory exports bound to the target's keyword. Tests and the start join the
// plug-in through it alike.
using System;
using System.Linq;
using System.Reflection;
using NationalInstruments.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Composition
{
    /// <summary>The host side of one plug-in: its composition, a project and the target envoy.</summary>
    public sealed class PluginHost : IDisposable
    {
        /// <summary>The keyword of the in-process native desktop target.</summary>
        public const string NativeDesktopTargetKeyword = "InProcessNativeDesktopTarget";

        /// <summary>
        /// Composes <paramref name="pluginAssembly"/> (with the host's own parts in <paramref name="hostParts"/>, such as
        /// host services that implement the plug-in's interfaces) and opens a project holding a target of <paramref name="targetKeyword"/>.
        /// </summary>
        public PluginHost(Assembly pluginAssembly, string targetKeyword = NativeDesktopTargetKeyword, string targetName = "Desktop", params Assembly[] hostParts)
        {
            Composition = new CompositionHost(new[] { pluginAssembly }.Concat(hostParts).ToArray());
            Project = new Project(Composition);
            TargetEnvoy = new Envoy(Project, targetKeyword) { Name = targetName };
        }

        public CompositionHost Composition { get; }

        public Project Project { get; }

        /// <summary>The target's envoy; its services are made on first query.</summary>
        public Envoy TargetEnvoy { get; }

        /// <summary>The target's compiler services (from the factory bound to the target's keyword).</summary>
        public ITargetCompilerServices TargetServices =>
            TargetEnvoy.QueryService<ITargetCompilerServices>().SingleOrDefault()
            ?? throw new InvalidOperationException("The plug-in has no compiler services for target " + TargetEnvoy.Keyword + ".");

        /// <summary>The target's compiler.</summary>
        public DelegatingTargetCompiler Compiler => (DelegatingTargetCompiler)TargetServices.Compiler;

        /// <summary>The sources the host builds DFIR from (the composition's any-MoC compiler).</summary>
        public SourceDfirRepository Sources => Composition.GetSharedExportedValue<SourceDfirRepository>();

        /// <summary>Detaches the target's services and closes the composition.</summary>
        public void Dispose()
        {
            TargetEnvoy.DetachServices();
            Composition.Dispose();
        }
    }
}
