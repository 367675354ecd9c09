// Stand-in for the host framework's execution service of a VI item: compiles the VI (its callees as the
// compiler asks for them) on the target the item is under and deploys it with its callees through the target's deployer.
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.MocCommon.Execution
{
    [ExportEnvoyServiceFactory(typeof(IExecutionService))]
    [BindsToKeyword(Keyword)]
    public sealed class VIExecutionServiceFactory : EnvoyServiceFactory
    {
        /// <summary>The keyword of VI items.</summary>
        public const string Keyword = "VirtualInstrument";

        /// <summary>The model definition type of VI items.</summary>
        public const string ModelDefinitionType = "NationalInstruments.LabVIEW.VI.Modeling.VirtualInstrument";

        protected override EnvoyService CreateService()
        {
            ExecutionService service = null;
            service = new ExecutionService(() => CompileAndDeploy(service.AssociatedEnvoy));
            return service;
        }

        /// <summary>Compiles the VI of <paramref name="vi"/> (its DFIR from the host's sources) and deploys it; its deployed package.</summary>
        private static IDeployedPackage CompileAndDeploy(Envoy vi)
        {
            var target = vi.QueryInheritedService<ITargetCompilerServices>().OfType<TargetServices>().First();
            var compiler = (DelegatingTargetCompiler)target.Compiler;
            var name = ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(vi.Name), vi.GetComponentName());
            var item = new SpecAndQName(compiler.CreateDefaultBuildSpec(name, SymbolTable.Create()), name);
            var information = compiler.GetCompileInformationAsync(item, new CompileCancellationToken(), new ProgressToken(), new CompileThreadState())
                .GetAwaiter().GetResult();
            var package = compiler.GetBuiltPackage(information.CompileCacheEntry.BuiltPackageToken);
            return package == null ? null : target.DeployTarget.DeployAsync(package).GetAwaiter().GetResult();
        }
    }
}
