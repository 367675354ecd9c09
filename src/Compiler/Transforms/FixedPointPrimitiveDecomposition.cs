using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Base class for primitive decompositions when handling fixed-point primitives.
    /// </summary>
    /// <typeparam name="T">The type of the primitive.</typeparam>
    public abstract class FixedPointPrimitiveDecomposition<T> : PrimitiveDecomposition<T> where T : Primitive
    {
        /// <summary>
        /// Tests whether the given terminals are valid types to be decomposed.
        /// </summary>
        protected abstract bool IsValidType(T prim);

        /// <summary>
        /// Tests whether the given terminals are valid configuration to be decomposed.
        /// </summary>
        protected abstract bool IsValidConfiguration(T prim);

        /// <inheritdoc />
        protected override bool IsDecomposable(T prim)
        {
            // Every terminal must be fixed-point or integer before a template is considered at
            // all.
            return prim.Terminals.All(term => term.DataType.IsAnyFixedPoint() || term.DataType.IsInteger());
        }

        /// <inheritdoc />
        protected override bool IsValidSignature(T prim, ICompilerSupportForVITemplate compilerSupport)
        {
            // Input connection is checked first, so type and configuration checks only run on
            // fully wired nodes.
            return FixedPointPrimitiveDecompositionHelper.IsConnected(prim)
                    && IsValidType(prim)
                    && IsValidConfiguration(prim);
        }
    }

    /// <summary>
    /// Helper methods for when dealing with known fixed-point primitive's decompositions.
    /// </summary>
    public static class FixedPointPrimitiveDecompositionHelper
    {
        /// <summary>
        /// Find out whether all input terminals in a given node are connected.
        /// </summary>
        public static bool IsConnected(NationalInstruments.Dfir.Node node)
        {
            // A single unwired input makes the node ineligible.
            return node.InputTerminals.All(Terminal.IsConnectedPredicate);
        }

        /// <summary>
        /// Determines whether the SineAndCosine-based implementation is a valid configuration.
        /// </summary>
        public static bool IsValidConfigurationSinCos(NIType outType)
        {
            // The output must be signed with at least two integer bits.
            return outType.IsSigned() && !(outType.GetLeft() < 2);
        }
    }
}
