// Stand-in for the host framework's CompareDataTypes: compares types for copying values between them.
namespace NationalInstruments.DataTypes
{
    public static class CompareDataTypes
    {
        /// <summary>Same for equal types, a conversion between numerics, else incompatible.</summary>
        public static CopyCompareResult CompareTypesForCopy(NIType sourceType, NIType destinationType)
        {
            if (sourceType.Equals(destinationType))
            {
                return CopyCompareResult.Same;
            }
            return sourceType.IsNumeric() && destinationType.IsNumeric() ? CopyCompareResult.NeedsConversion : CopyCompareResult.Incompatible;
        }
    }
}
