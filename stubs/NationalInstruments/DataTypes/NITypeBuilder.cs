// Stand-in for the host framework's NITypeBuilder: the base of the type builders.
namespace NationalInstruments.DataTypes
{
    public abstract class NITypeBuilder : NIAttributedBaseBuilder
    {
    }
}
