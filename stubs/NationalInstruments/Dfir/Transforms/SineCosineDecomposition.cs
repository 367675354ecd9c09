// Stand-in for the host framework's SineCosineDecomposition: the host's rewrite of fixed-point Sine \& Cosine nodes.
// A fixed-point Sine & Cosine node becomes a Sine node and a Cosine node on the same input, one per wired output,
// each keeping its output's override (a primitive goes to the target with one overridden terminal at most).
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir.Transforms
{
    public class SineCosineDecomposition : IDfirTransform
    {
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
            foreach (var sinCos in dfirRoot.BlockDiagram.GetAllNodes().OfType<SineAndCosinePrimitive>().Where(n => n.XTerminal.DataType.IsAnyRealFixedPoint()).ToList())
            {
                var associator = DecompositionAssociator.Create();
                var newNodes = new List<Node>();
                if (sinCos.SinOfXTerminal.IsConnected)
                {
                    var sine = SinePrimitive.Create(sinCos.ParentDiagram);
                    Split(associator, sinCos, sinCos.SinOfXTerminal, sine.XTerminal, sine.SinOfXTerminal);
                    newNodes.Add(sine);
                }
                if (sinCos.CosOfXTerminal.IsConnected)
                {
                    var cosine = CosinePrimitive.Create(sinCos.ParentDiagram);
                    Split(associator, sinCos, sinCos.CosOfXTerminal, cosine.XTerminal, cosine.CosOfXTerminal);
                    newNodes.Add(cosine);
                }
                associator.UpdateNodes(sinCos, newNodes);
                sinCos.RemoveFromGraphWithUnwire();
            }
        }

        private static void Split(DecompositionAssociator associator, SineAndCosinePrimitive sinCos, Terminal output, Terminal newInput, Terminal newOutput)
        {
            if (output.IsOverridden())
            {
                newOutput.Override(output);
            }
            associator.UpdateConnections(sinCos.XTerminal, newInput);
            associator.UpdateConnections(output, newOutput);
        }
    }
}
