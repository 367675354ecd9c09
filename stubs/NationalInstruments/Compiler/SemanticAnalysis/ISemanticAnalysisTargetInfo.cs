// Stand-in for the host framework's ISemanticAnalysisTargetInfo: what semantic analysis knows of the target.
namespace NationalInstruments.Compiler.SemanticAnalysis
{
    public interface ISemanticAnalysisTargetInfo
    {
        /// <summary>The kind of target (which rules apply).</summary>
        string TargetKind { get; }

        System.Collections.Generic.IEnumerable<string> GetReservedPropertyNames();

        bool IsRecursionSupported();

        bool SupportsErrorTerminalsOnPropertyNode { get; }

        bool SupportsDebugging { get; }

        /// <summary>The largest fixed size array inferred from controls and indicators (-1: no limit).</summary>
        int MaximumInferredFixedSizeArraySize { get; }
    }
}
