// Stand-in for the host framework's NativeMethodErrorCheckingLevel.
namespace NationalInstruments.DataTypes
{
    public enum NativeMethodErrorCheckingLevel
    {
        None,
        Default,
        Maximum,
    }
}
