// Stand-in for the host framework's CORDIC parameters: the arctangent table and the inverse gain.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataValues;

namespace NationalInstruments.Dfir.Transforms
{
    public static class Parameters
    {
        /// <summary>
        /// The CORDIC rotation angles atan(2^-i), i = 0 .. iterations-1, each rounded to a fixed-point number of
        /// <paramref name="wordLength"/> bits with <paramref name="integerWordLength"/> integer bits (signed unless <paramref name="unsigned"/>).
        /// </summary>
        public static IEnumerable<Number> CordicLookupTable(Coordinate coordinate, int iterations, int wordLength, int integerWordLength, bool unsigned)
        {
            double step = Math.Pow(2, integerWordLength - wordLength);
            double max = Math.Pow(2, unsigned ? integerWordLength : integerWordLength - 1) - step;
            return Enumerable.Range(0, iterations).Select(i => new Number(Math.Min(max, Math.Round(Math.Atan(Math.Pow(2, -i)) / step) * step))).ToList();
        }

        /// <summary>1 / prod(sqrt(1 + 2^-2i)) over the iterations, rounded to <paramref name="fractionalBits"/> fraction bits.</summary>
        public static Number InverseCordicGain(Coordinate coordinate, int iterations, int fractionalBits)
        {
            double gain = 1;
            for (int i = 0; i < iterations; i++)
            {
                gain *= Math.Sqrt(1 + Math.Pow(2, -2 * i));
            }
            double step = Math.Pow(2, -fractionalBits);
            return new Number(Math.Round(1 / gain / step) * step);
        }
    }
}
