// Stand-in for the host framework's FixedPointParameters: settings for fixed-point math of a VI or node.
namespace NationalInstruments.DataTypes.Attributes
{
    public class FixedPointParameters
    {
        /// <summary>The default largest internal word length of trig functions.</summary>
        public const int DefaultMaximumTrigFunctionWordLength = 24;

        public FixedPointParameters()
        {
            MaximumTrigFunctionWordLength = DefaultMaximumTrigFunctionWordLength;
        }

        public FixedPointParameters(FixedPointParameters other)
        {
            MaximumTrigFunctionWordLength = other.MaximumTrigFunctionWordLength;
        }

        public int MaximumTrigFunctionWordLength { get; set; }
    }
}
