// Stand-in for the host framework's ClassFieldAccessorPropertyNodeDecomposition: replaces a property node
// on a class by a field accessor node that a derived class makes.
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler.SemanticAnalysis;

namespace NationalInstruments.Dfir.Transforms
{
    public abstract class ClassFieldAccessorPropertyNodeDecomposition : IPropertyNodeDecomposition
    {
        /// <summary>Property nodes on user-defined classes read and write their fields.</summary>
        public virtual bool CanDecomposeInstanceDataType(DataTypes.NIType instanceDataType) => DataTypes.PFTypes.IsUserDefinedClass(instanceDataType);

        /// <summary>
        /// Makes the field accessor on <paramref name="diagram"/> and associates each terminal name of the
        /// property node with the accessor terminal at the same position.
        /// </summary>
        public virtual Task<DecompositionTransformResult> DecomposeAsync(PropertyNode propertyNode, Diagram diagram, DecompositionTerminalAssociator terminalAssociator, ISemanticAnalysisTargetInfo targetInfo)
        {
            var accessorNode = (Node)CreateFieldAccessorFromPropertyNode(propertyNode, diagram);
            var count = System.Math.Min(propertyNode.Terminals.Count, accessorNode.Terminals.Count);
            for (int i = 0; i < count; i++)
            {
                var name = propertyNode.Terminals[i].Name ?? i.ToString();
                terminalAssociator.AssociateTerminalByName(name, accessorNode.Terminals[i]);
            }
            return Task.FromResult(new DecompositionTransformResult(new[] { accessorNode }));
        }

        protected abstract IPropertyNode CreateFieldAccessorFromPropertyNode(PropertyNode originalPropertyNode, Diagram newDiagram);
    }
}
