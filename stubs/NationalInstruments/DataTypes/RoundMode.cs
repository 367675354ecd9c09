// Stand-in for the host framework's RoundMode: rounding as numeric settings name it.
namespace NationalInstruments.DataTypes
{
    public enum RoundMode
    {
        RoundHalfUp,
        RoundHalfEven,
        RoundTowardsPositiveInfinity,
        RoundTowardsNegativeInfinity,
        RoundTowardsZero,
        Truncate,
    }
}
