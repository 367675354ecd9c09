// Stand-in for the host framework's GllInterfaceDefinition: the definition of a built GLL as the project shows it:
// a tree of namespaces under a global one, with the GLL's exported functions in them.
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.MocCommon.Components.SourceModel
{
    public class GllInterfaceDefinition : Definition
    {
        public const string NamespaceKeyword = "GllNamespace";
        public const string ExportedFunctionKeyword = "GllExportedFunction";

        private Envoy _globalNamespaceEnvoy;

        [ExportDefinitionFactory("BinaryComponentDefinition")]
        public static GllInterfaceDefinition Create(IElementCreateInfo elementCreateInfo)
        {
            var definition = new GllInterfaceDefinition();
            definition.Init(elementCreateInfo);
            return definition;
        }

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        /// <summary>The envoy of the global namespace, under the definition's own envoy.</summary>
        public Envoy GlobalNamespaceEnvoy =>
            _globalNamespaceEnvoy ?? (_globalNamespaceEnvoy = new Envoy(ReferencingEnvoy.Project, NamespaceKeyword, ReferencingEnvoy) { Name = string.Empty });

        public Envoy AddNewNamespace(Envoy parentEnvoy, string name) => Add(parentEnvoy, NamespaceKeyword, name);

        public Envoy AddNewExportedFunction(Envoy parentEnvoy, string name) => Add(parentEnvoy, ExportedFunctionKeyword, name);

        private Envoy Add(Envoy parentEnvoy, string keyword, string name)
        {
            var envoy = new Envoy(parentEnvoy.Project, keyword, parentEnvoy) { Name = name };
            TransactionManager.RecordAdded(envoy);
            return envoy;
        }
    }
}
