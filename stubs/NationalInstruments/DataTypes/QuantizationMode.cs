// Stand-in for the host framework's fixed-point quantization (rounding) modes (several host spellings share a value).
namespace NationalInstruments.DataTypes
{
    public enum QuantizationMode
    {
        Default = 0,
        Truncate = 1,
        TRUNCATE = Truncate,
        Complement = Truncate,
        RoundToNegInfinity = 2,
        Floor = RoundToNegInfinity,
        RoundToPosInfinity = 3,
        Ceiling = RoundToPosInfinity,
        RoundToInf = RoundToPosInfinity,
        TowardsZero = 4,
        RoundTowardsZero = TowardsZero,
        AwayFromZero = 5,
        ROUND = AwayFromZero,
        Convergent = 6,
        VariableMode = 7,
    }
}
