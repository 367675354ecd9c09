// Stand-in for the host framework's OverrideAttributes: a terminal's overridden output type and its
// word length reduction (quantization, overflow) modes, kept in a named attribute token of the root. A
// value type: a terminal never set reads as not overridden.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public struct OverrideAttributes
    {
        /// <summary>The name of the root's token holding the overrides of its terminals.</summary>
        public static readonly AttributeDescriptor DefaultTokenName = new AttributeDescriptor("TerminalOverrides", true);

        public OverrideAttributes(bool isOverridden, NIType overrideType, WordLengthReductionMode wordLengthReductionMode)
        {
            IsOverridden = isOverridden;
            OverrideType = overrideType;
            WordLengthReductionMode = wordLengthReductionMode;
        }

        public bool IsOverridden { get; }

        public NIType OverrideType { get; }

        public WordLengthReductionMode WordLengthReductionMode { get; }
    }
}
