/*
 * A compile transform that raises the maximum trig-function word length to at least 35 bits. It
 * does this on the diagram root and on each node that carries fixed-point parameters. Values
 * already at or above 35 are kept, so the setting only grows.
 */
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataTypes.Attributes;
using NationalInstruments.Diagnostics;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Pipeline;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    public class TrigWordLengthLimitRelaxation : IDfirTransform
    {
        private const int TrigFunctionInternalWordLengthLimit = 35;

        public static TrigWordLengthLimitRelaxation Create()
        {
            return new TrigWordLengthLimitRelaxation();
        }

        private TrigWordLengthLimitRelaxation() {}

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // The root is handled first, and then each node returned by GetAllNodes that has its
            // own fixed-point parameters.
            RelaxParameters(dfirRoot);
            foreach (var node in dfirRoot.BlockDiagram.GetAllNodes())
            {
                if (node.HasFixedPointParametersAttribute())
                {
                    RelaxParameters(node);
                }
            }
        }

        private static void RelaxParameters(Node node)
        {
            // Works on a copy built from the node's parameters and writes it back only when the
            // limit changes.
            var modifiedParameters = new FixedPointParameters(node.GetFixedPointParameters());
            // For example, a limit of 24 becomes 35, while a limit of 40 stays 40 and the node is
            // not written.
            if (modifiedParameters.MaximumTrigFunctionWordLength >= TrigFunctionInternalWordLengthLimit)
            {
                return;
            }
            modifiedParameters.MaximumTrigFunctionWordLength = TrigFunctionInternalWordLengthLimit;
            node.SetFixedPointParameters(modifiedParameters);
        }
    }
}
