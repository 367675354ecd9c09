using System;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Word lengths of the internal values of the CORDIC implementation of Re/Im To Polar, by input word
    /// length and number of iterations. Each iteration can lose up to half a step to rounding, so the
    /// internal words carry ceil(log2(iterations)) guard bits below the precision the result needs; no
    /// word is wider than 64 bits.
    /// </summary>
    public static class RealImaginaryToPolarDecompositionTables
    {
        /// <summary>
        /// The widest internal word.
        /// </summary>
        public const int MaximumWordLength = 64;

        /// <summary>
        /// Integer bits of the internal phase (it holds values in [-pi, pi]).
        /// </summary>
        public const int InternalPhaseIntegerBits = 3;

        /// <summary>
        /// Word length of the magnitude carried through the add/sub iterations: the input word, two bits of
        /// CORDIC gain growth and the guard bits.
        /// </summary>
        /// <param name="inputWordLength">Word length of the (signed) X/Y input.</param>
        /// <param name="iterations">Number of CORDIC iterations.</param>
        public static ushort GetInternalMagnitudeWordLength(int inputWordLength, int iterations)
        {
            return (ushort)Math.Min(MaximumWordLength, inputWordLength + 2 + GuardBits(iterations));
        }

        /// <summary>
        /// Fractional bits of the internal phase: one per iteration (the rotation angles halve each time)
        /// and the guard bits, within the widest word.
        /// </summary>
        /// <param name="inputWordLength">Word length of the (signed) X/Y input.</param>
        /// <param name="iterations">Number of CORDIC iterations.</param>
        public static short GetInternalPhaseRight(int inputWordLength, int iterations)
        {
            return (short)Math.Min(MaximumWordLength - InternalPhaseIntegerBits, iterations + GuardBits(iterations));
        }

        /// <summary>
        /// Word length (all fraction) of the inverse CORDIC gain: as precise as the internal magnitude.
        /// </summary>
        /// <param name="inputWordLength">Word length of the (signed) X/Y input.</param>
        /// <param name="iterations">Number of CORDIC iterations.</param>
        public static ushort GetInverseGainWordLength(int inputWordLength, int iterations)
        {
            return GetInternalMagnitudeWordLength(inputWordLength, iterations);
        }

        /// <summary>
        /// ceil(log2(iterations)), at least 1.
        /// </summary>
        private static int GuardBits(int iterations)
        {
            int bits = 1;
            while ((1 << bits) < iterations)
            {
                bits++;
            }
            return bits;
        }
    }
}
