// Stand-in for the host framework's CoercionNodeDecomposition: inserts coercions where a terminal's type differs
// from what is wired to it, or decomposes them. The stand-in graph carries its conversions as explicit nodes
// (which the plug-in's conversion inserter adds), so there are no coercion nodes to make or decompose.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class CoercionNodeDecomposition : IDfirTransform
    {
        private CoercionNodeDecomposition(TargetCompiler targetCompiler, bool insertExplicitCoercions, bool preventSignDemotion, bool requireFixedPointInputsAndOutputs)
        {
            TargetCompiler = targetCompiler;
            InsertExplicitCoercions = insertExplicitCoercions;
            PreventSignDemotion = preventSignDemotion;
            RequireFixedPointInputsAndOutputs = requireFixedPointInputsAndOutputs;
        }

        public TargetCompiler TargetCompiler { get; }

        public bool InsertExplicitCoercions { get; }

        public bool PreventSignDemotion { get; }

        public bool RequireFixedPointInputsAndOutputs { get; }

        public static CoercionNodeDecomposition CreateForExplicitCoercionInsertion(TargetCompiler targetCompiler, bool preventSignDemotion) =>
            new CoercionNodeDecomposition(targetCompiler, true, preventSignDemotion, false);

        public static CoercionNodeDecomposition CreateForCoercionDecomposition(TargetCompiler targetCompiler, bool preventSignDemotion, bool requireFixedPointInputsAndOutputs) =>
            new CoercionNodeDecomposition(targetCompiler, false, preventSignDemotion, requireFixedPointInputsAndOutputs);

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
