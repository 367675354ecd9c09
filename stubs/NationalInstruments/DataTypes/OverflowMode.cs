// Stand-in for the host framework's fixed-point overflow modes (several host spellings share a value).
namespace NationalInstruments.DataTypes
{
    public enum OverflowMode
    {
        Default = 0,
        Saturate = 1,
        SATURATE = Saturate,
        HardClip = Saturate,
        Wrap = 2,
        NoSat = Wrap,
        WRAP_UNSAFE = Wrap,
        OriginalResult = 3,
    }
}
