// Stand-in for the host framework's WordLengthReductionMode: the quantization and overflow modes of a
// fixed-point result, and the translation from numeric settings' round/overflow names.
namespace NationalInstruments.DataTypes
{
    public struct WordLengthReductionMode
    {
        public WordLengthReductionMode(QuantizationMode quantizationMode, OverflowMode overflowMode)
        {
            QuantizationMode = quantizationMode;
            OverflowMode = overflowMode;
        }

        public QuantizationMode QuantizationMode { get; }

        public OverflowMode OverflowMode { get; }

        public static QuantizationMode TranslateRoundModes(RoundMode mode)
        {
            switch (mode)
            {
                case RoundMode.RoundHalfUp: return QuantizationMode.AwayFromZero;
                case RoundMode.RoundHalfEven: return QuantizationMode.Convergent;
                case RoundMode.RoundTowardsPositiveInfinity: return QuantizationMode.RoundToPosInfinity;
                case RoundMode.RoundTowardsNegativeInfinity: return QuantizationMode.RoundToNegInfinity;
                case RoundMode.RoundTowardsZero: return QuantizationMode.TowardsZero;
                default: return QuantizationMode.Truncate;
            }
        }

        public static OverflowMode TranslateOverflowModes(NumericOverflow mode) =>
            mode == NumericOverflow.Wrap ? OverflowMode.Wrap : OverflowMode.Saturate;
    }
}
