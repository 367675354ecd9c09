namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    using System.Linq;
    using NationalInstruments.Compiler;
    using NationalInstruments.Compiler.SemanticAnalysis;
    using NationalInstruments.NativeTarget.Compiler.Dfir;
    using NationalInstruments.Dfir;

    /// <summary>
    /// The purpose of this transform is to change any type in the DFIR that is of
    /// the form arrayOfArrayOfElement[fixed size][] to arrayOfArrayOfElement[] (an array
    /// of elm of unfixed length) for nodes that do not understand fixed size arrays
    /// </summary>
    public sealed class FixedSizeArrayRemover : IDfirTransform
    {
        /// <summary>
        /// The purpose of this transform is to change any type in the DFIR that is of
        /// the form arrayOfArrayOfElement[fixed size][] to arrayOfArrayOfElement[] (an array
        /// of elm of unfixed length) for nodes that do not understand fixed size arrays
        /// </summary>
        /// <param name="dfirRoot">The root of the dfir.</param>
        /// <param name="cancellationToken">The compilation root needed to check for user canceled
        /// or Compilation failed.</param>
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // Cancellation is checked once, before any types change, so a cancel never leaves the
            // diagram partly rewritten.
            if (cancellationToken.IsCancellationRequested)
            {
                CompileCanceledException.ThrowIt();
            }

            // The snapshot keeps the enumeration stable while terminal types are changed.
            foreach (var node in dfirRoot.BlockDiagram.GetAllNodes().ToList())
            {
                // Constants, data accessors and method calls keep their fixed-size types.
                if (node.Terminals.Any(t => t.DataType.IsOrContainsFixedSizeArray()) && !(node is Constant) && !(node is DataAccessor) && !(node is MethodCall))
                {
                    var intrinsic = node as LegacyPrimitive;
                    // Legacy primitives with these two resource ids also keep their fixed-size
                    // types. Every other primitive has all of its fixed-size terminals made
                    // variable.
                    if (intrinsic == null || 
                        (intrinsic.ResourceId != 3135 && intrinsic.ResourceId != 3136))
                    {
                        node.Terminals.Where(t => t.DataType.IsOrContainsFixedSizeArray()).
                            ForEach(t => t.DataType = t.DataType.ChangeFixedSizeArrayToVariable());
                    }
                }
            }
        }
    }
}
