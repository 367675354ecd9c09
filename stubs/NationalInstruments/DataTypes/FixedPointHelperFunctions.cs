// Stand-in for the host framework's FixedPointHelperFunctions.
namespace NationalInstruments.DataTypes
{
    public static class FixedPointHelperFunctions
    {
        /// <summary>An unsigned fixed-point type becomes signed with one more integer bit (same fraction); others stay as they are.</summary>
        public static NIType PromoteToSignedFixedPoint(NIType type)
        {
            if (!type.IsAnyFixedPoint() || type.IsSigned())
            {
                return type;
            }
            return type.With(d =>
            {
                d.Signed = true;
                d.WordLength += 1;
                d.IntegerWordLength += 1;
            });
        }
    }
}
