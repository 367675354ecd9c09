// Stand-in for the host framework's case range: a selector value, or values from LowValue to HighValue.
using System;
using System.Globalization;

namespace NationalInstruments.Dfir
{
    public class CaseRange
    {
        public CaseRange(object value)
            : this(value, value)
        {
        }

        public CaseRange(object lowValue, object highValue)
        {
            LowValue = lowValue;
            HighValue = highValue;
        }

        public object LowValue { get; }

        public object HighValue { get; }

        /// <summary>The value ("3", "abc") or the range ("1..5").</summary>
        public override string ToString()
        {
            string low = Convert.ToString(LowValue, CultureInfo.InvariantCulture);
            return Equals(LowValue, HighValue) ? low : low + ".." + Convert.ToString(HighValue, CultureInfo.InvariantCulture);
        }
    }
}
