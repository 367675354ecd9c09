// Stand-in for the host framework's IDecomposeImplementation: a node that can be decomposed into simpler nodes.
using NationalInstruments.Compiler.SemanticAnalysis;

namespace NationalInstruments.Dfir.Plugin
{
    public interface IDecomposeImplementation
    {
        /// <summary>When the node is decomposed on the target <paramref name="targetInfo"/>.</summary>
        DecomposeStrategy DecomposeWhen(ISemanticAnalysisTargetInfo targetInfo);
    }
}
