// Stand-in for the host framework's ISemanticAnalysisTargetInfo: what semantic analysis knows of the target.
namespace NationalInstruments.Compiler.SemanticAnalysis
{
    public interface ISemanticAnalysisTargetInfo
    {
        /// <summary>The kind of target (which rules apply).</summary>
        string TargetKind { get; }
    }
}
