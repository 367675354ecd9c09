using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Dfir.Component;
using NationalInstruments.MocCommon.Components.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Source model builder class for LabVIEW Gll Interface projects
    /// </summary>
    internal sealed class GllInterfaceSourceModelBuilder
    {
        /// <summary>
        /// Constructs the <see cref="GllInterfaceSourceModelBuilder"/>
        /// </summary>
        /// <param name="host">The Composition Host</param>
        public GllInterfaceSourceModelBuilder(ICompositionHost host)
        {
        }

        /// <summary>
        /// Builds a source model structure for the given graphical program version
        /// under the targetEnvoy
        /// </summary>
        /// <param name="gllRoot">The ROOT of the gll</param>
        /// <param name="targetEnvoy">Target Envoy for the source model</param>
        /// <returns>The definition file</returns>
        public ILockedSourceFile BuildSourceModel(GllRoot gllRoot, Envoy targetEnvoy)
        {
            // The definition file is created under the target first; its envoy's reference
            // definition is then cast, which throws if the keyword yields another definition type.
            ILockedSourceFile gllDefinitionFile = CreateDefinition(new QualifiedName(gllRoot.ComponentName), targetEnvoy);
            GllInterfaceDefinition gllDefinition = (GllInterfaceDefinition)gllDefinitionFile.Envoy.ReferenceDefinition;
            Envoy globalNamespaceEnvoy = gllDefinition.GlobalNamespaceEnvoy;
            // All namespace and function additions happen in one transaction, so the tree appears
            // as a whole when committed; an exception before Commit leaves none of it.
            using (var transaction = gllDefinition.TransactionManager.BeginTransaction("Build GllInterfaceDefinition ", TransactionPurpose.Show))
            {
                // Scan down global namespace
                BuildSourceModelUnderEnvoy(gllDefinition, globalNamespaceEnvoy, gllRoot.GlobalNamespace);
                transaction.Commit();
            }

            return gllDefinitionFile;
        }

        /// <summary>
        /// Digs through the namespaces looking for exported functions
        /// </summary>
        /// <param name="gllDefinition">The definition for the gll</param>
        /// <param name="parentEnvoy">the parent envoy</param>
        /// <param name="namespaceElement">The DFIR namespace</param>
        private void BuildSourceModelUnderEnvoy(GllInterfaceDefinition gllDefinition, Envoy parentEnvoy, Namespace namespaceElement)
        {
            // Depth first: each subnamespace envoy is created and filled before its siblings'
            // exported functions are added at this level.
            foreach (var ns in namespaceElement.Subspaces)
            {
                Envoy newNamespaceEnvoy = gllDefinition.AddNewNamespace(parentEnvoy, ns.Name);
                BuildSourceModelUnderEnvoy(gllDefinition, newNamespaceEnvoy, ns);
            }
            foreach (var member in namespaceElement.ExportedMembers)
            {
                // Only the unqualified name is used, because nesting under the parent envoy
                // already carries the namespace path.
                gllDefinition.AddNewExportedFunction(
                       parentEnvoy,
                       ExtendedQualifiedNameHelper.GetUnqualifiedProjectItemName(member.ExtendedQualifiedName));
            }
        }

        /// <summary>
        /// Creates the base element for the definition
        /// </summary>
        /// <param name="name">Fqn for the definition</param>
        /// <param name="parentEnvoy">Parent envoy for the definition</param>
        /// <returns>The locked source file Reference</returns>
        private ILockedSourceFile CreateDefinition(QualifiedName name, Envoy parentEnvoy)
        {
            // The keyword selects which definition kind is created for the new file.
            var createInfo = EnvoyCreateInfo.CreateForNew((BindingKeyword)"BinaryComponentDefinition", name);
            return parentEnvoy.AddNewSourceFileReference(createInfo);
        }
    }
}
