/*
 * Defines types that view a timestamp as two 64-bit fixed-point halves, a signed integer-only
 * whole-seconds field and an unsigned fraction-only fractional-seconds field, joined into one
 * cluster.
 */
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    public static class TimestampDecompositionHelper
    {
        /// <summary>
        ///Mapping of Timestamp fields to the 64_64 overlay.
        /// </summary>
        public static readonly NIType FixedPoint64IntegerType = PFTypes.Factory.MakeFixedPointSpecifyWordLength(true, 64, 64);

        /// <summary>
        /// Unsigned, with all 64 bits fractional, so values lie in [0, 1).
        /// </summary>
        public static readonly NIType FixedPoint64UnsignedFractionalType = PFTypes.Factory.MakeFixedPointSpecifyWordLength(false, 64, 0);

        public static NIType CreateCluster6464Type()
        {
            var builder = PFTypes.Factory.DefineCluster();
            builder.DefineField(FixedPoint64IntegerType, WholeSeconds);
            builder.DefineField(FixedPoint64UnsignedFractionalType, FractionalSeconds);

            return builder.CreateType();
        }

        public static readonly string WholeSeconds = LocalizationHelpers.NotLocalized("wholeSeconds");
        public static readonly string FractionalSeconds = LocalizationHelpers.NotLocalized("fractionalSeconds");

        /// <summary>
        /// Declared after WholeSeconds and FractionalSeconds because static initializers run in
        /// text order. Placed earlier, CreateCluster6464Type would see both field names still null.
        /// </summary>
        public static readonly NIType Cluster6464Type = CreateCluster6464Type();
    }
}
