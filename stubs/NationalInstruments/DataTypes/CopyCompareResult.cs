// Stand-in for the host framework's CopyCompareResult: whether a value of one type can be copied into another.
namespace NationalInstruments.DataTypes
{
    public enum CopyCompareResult
    {
        Same,
        NeedsConversion,
        Incompatible,
    }
}
