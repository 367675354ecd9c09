// Stand-in for the host framework's NativeMethodStringEncoding.
namespace NationalInstruments.DataTypes
{
    public enum NativeMethodStringEncoding
    {
        Unset,
        Ansi,
        Utf8,
        Utf16,
    }
}
