// Stand-in for the host framework's IPropertyNodeDecomposition: decomposes property nodes of some instance types.
using System.Threading.Tasks;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir.Transforms
{
    public interface IPropertyNodeDecomposition
    {
        bool CanDecomposeInstanceDataType(NIType instanceDataType);

        /// <summary>Makes, on <paramref name="diagram"/>, the nodes that do the property node's work and associates its terminals by name.</summary>
        Task<DecompositionTransformResult> DecomposeAsync(PropertyNode propertyNode, Diagram diagram, DecompositionTerminalAssociator terminalAssociator, ISemanticAnalysisTargetInfo targetInfo);
    }
}
