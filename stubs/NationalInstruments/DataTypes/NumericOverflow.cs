// Stand-in for the host framework's NumericOverflow: overflow handling as numeric settings name it.
namespace NationalInstruments.DataTypes
{
    public enum NumericOverflow
    {
        Wrap,
        Saturate,
    }
}
