using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Transforms;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using System.Threading.Tasks;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Transform to crack out all native property nodes (calls to CluGet/SetCluValueByPath_v3) and value class field accessor nodes
    /// </summary>
    public sealed class NativeClassFieldAccessorPropertyNodeDecomposition : ClassFieldAccessorPropertyNodeDecomposition
    {
        /// <summary>
        /// Run the decomposition of property and field nodes.
        /// </summary>
        /// <param name="propertyNode">Property node to decompose</param>
        /// <param name="diagram">Diagram in which the property node resides in</param>
        /// <param name="terminalAssociator">Object to keep the references up to date when creating new nodes.</param>
        /// <param name="targetInfo">the target specific information</param>
        /// <returns>List of nodes created by the decomposition process</returns>
        public override async Task<DecompositionTransformResult> DecomposeAsync(PropertyNode propertyNode, Diagram diagram, DecompositionTerminalAssociator terminalAssociator, ISemanticAnalysisTargetInfo targetInfo)
        {
            propertyNode.VerifyArgumentIsNotNull("propertyNode");
            diagram.VerifyArgumentIsNotNull("diagram");
            terminalAssociator.VerifyArgumentIsNotNull("terminalAssociator");
            // Registers this transform's category on the root before any message is set, so
            // failures reported below are grouped under TransformCategory.
            DfirMessageHelper.MarkErrorCategoryChanged(diagram.DfirRoot, TransformCategory);
            // Dependencies must be added and checked before the base decomposition runs; if any
            // type stays unresolved this call throws and the base decomposition never runs.
            await ResolveAndVerifyDependenciesForPrivateDataAsync(propertyNode, diagram);
            return await base.DecomposeAsync(propertyNode, diagram, terminalAssociator, targetInfo);
        }

        /// <summary>
        /// Creates the field accessor dfir node.
        /// </summary>
        /// <param name="originalPropertyNode">The original property node.</param>
        /// <param name="newDiagram">The new diagram.</param>
        /// <returns></returns>
        protected override IPropertyNode CreateFieldAccessorFromPropertyNode(PropertyNode originalPropertyNode, Diagram newDiagram)
        {
            // Only the first property item is carried over, so the accessor built here always
            // holds exactly one item with the same action, data type and path.
            var prop = originalPropertyNode.PropertyItems.First();
            var propnode = ValueClassFieldAccessorNode.Create(newDiagram, originalPropertyNode.Instance);
            propnode.AddPropertyItem(prop.Action, prop.Terminal.DataType, prop.Property.Path);
            return propnode;
        }

        private static async Task ResolveAndVerifyDependenciesForPrivateDataAsync(PropertyNode propertyNode, Diagram diagram)
        {
            var signatureDependencies = await ResolveAndAddDependenciesForPropertyNodeAsync(propertyNode, diagram);

            // Err on the side of caution - we need all the information we can get about private data dependencies or else this transform is unsound
            VerifyAllSignatureDependenciesAreFullyResolved(propertyNode, signatureDependencies);
        }

        private static async Task<IEnumerable<SignatureDependency>> ResolveAndAddDependenciesForPropertyNodeAsync(PropertyNode propertyNode, Diagram diagram)
        {
            // Builds a cluster from the class fields so the dependencies of the private data can
            // be collected like those of any other type.
            var generatedPrivateDataType = propertyNode.InstanceDataType.CreateClusterFromClassFields();
            var signatureDependencies = await SignatureDependencyHelper.CreateSignatureDependenciesFromTypeAsync(generatedPrivateDataType, diagram);

            // Dependencies are recorded on the root against this node before verification, so they
            // are in place even when the compile is then aborted.
            AddTypeDependenciesToPropertyNode(propertyNode, signatureDependencies);

            return signatureDependencies;
        }

        private static void VerifyAllSignatureDependenciesAreFullyResolved(PropertyNode propertyNode, IEnumerable<SignatureDependency> signatureDependencies)
        {
            var errorOccurred = false;
            // A dependency whose name has no component part is treated as unresolved. Every such
            // dependency gets its own message before the abort, so the user sees all of them at
            // once rather than only the first.
            foreach (var dependency in signatureDependencies.Where((dep) => dep.Name.ComponentName == ExtendedQualifiedName.NoComponent))
            {
                SetFailedResolveMessage(propertyNode, dependency);
                errorOccurred = true;
            }

            if (errorOccurred)
            {
                // Thrown once, after the loop, with the spec and qualified name of the root that
                // owns the node.
                TargetCompileAbortedDueToErrorException.ThrowIt(propertyNode.DfirRoot.SpecAndQName);
            }
        }

        private static void SetFailedResolveMessage(Node node, SignatureDependency dependency)
        {
            var errorMessage = CommonNodeUserMessages.CreateFailedToResolveTypeDependencyMessage(TransformCategory, dependency.Signature.GetTypeDefinitionQualifiedName());

            node.SetDfirMessage(errorMessage);
        }

        private static void AddTypeDependenciesToPropertyNode(PropertyNode originalPropertyNode, IEnumerable<SignatureDependency> signatureDependencies)
        {
            // The null argument is passed as it stands; the dependencies are attached to the
            // original property node, not to the accessor that replaces it.
            originalPropertyNode.DfirRoot.AddDependencies(originalPropertyNode, null, signatureDependencies);
        }

        /// <summary>
        /// Transform Category.
        /// </summary>
        public static readonly string TransformCategory = typeof(NativeClassFieldAccessorPropertyNodeDecomposition).FullName;
    }
}
