// Stand-in for the host framework's Number: a numeric value of any precision (held as a double here).
using System;
using System.Globalization;

namespace NationalInstruments.DataValues
{
    public struct Number : IEquatable<Number>
    {
        public Number(double value)
        {
            Value = value;
        }

        public double Value { get; }

        /// <summary>Pi rounded to <paramref name="bits"/> significant bits.</summary>
        public static Number GetPi(int bits)
        {
            double scale = Math.Pow(2, bits - 2);
            return new Number(Math.Round(Math.PI * scale) / scale);
        }

        public static Number operator -(Number n) => new Number(-n.Value);

        public bool Equals(Number other) => Value.Equals(other.Value);

        public override bool Equals(object obj) => obj is Number other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString("R", CultureInfo.InvariantCulture);
    }
}
