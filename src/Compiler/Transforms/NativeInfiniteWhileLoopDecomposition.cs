namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    using System.Linq;
    using NationalInstruments.Compiler;
    using NationalInstruments.Dfir;

    /// <summary>
    /// This transform makes sure that native vi's always have a loop condition terminal connected to a false constant.
    /// Native applications are infinite by nature.
    /// </summary>
    public sealed class NativeInfiniteWhileLoopDecomposition : IDfirTransform
    {
        /// <summary>
        /// This transform makes sure that native vi's always have a loop condition terminal connected to a false constant.
        /// Native applications are infinite by nature.
        /// </summary>       
        /// <param name="dfirRoot">The root of the dfir.</param>
        /// <param name="cancellationToken">The compilation root needed to check for user canceled
        /// or Compilation failed.</param>
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                CompileCanceledException.ThrowIt();
            }

            Decompose(dfirRoot.BlockDiagram);
        }

        private void Decompose(Diagram diagram)
        {
            // We need to iterate over a copy as we may be changing the nodes collection as we iterate.
            foreach (var current in diagram.Nodes.ToArray())
            {
                var currentAsStructure = current as Structure;
                if (currentAsStructure != null)
                {
                    Decompose(currentAsStructure);
                }
            }
        }

        private void Decompose(Structure structure)
        {
            WhileLoop whileLoopStructure = structure as WhileLoop;
            // Only loops without a stop condition get one. A loop whose condition the user wired
            // keeps it.
            if (whileLoopStructure != null && whileLoopStructure.LoopCondition == null)
            {
                // A constant false is wired into the new condition so the loop never stops, which
                // matches native programs running forever.
                var lc = whileLoopStructure.CreateLoopCondition(LoopConditionType.WhileLoop);

                var cid = Constant.Create(whileLoopStructure.Diagram, false);

                WiringHelpers.WireTogether(cid.OutputTerminal, lc.GetInnerTerminal(0, 0), SourceModelIdSource.NoSourceModelId);
            }

            // The recursion runs into every subdiagram, so nested while loops are also given a
            // condition. Structures that are not loops still have their diagrams searched.
            foreach (Diagram innerDiagram in structure.Diagrams)
            {
                this.Decompose(innerDiagram);
            }
        }
    }
}
