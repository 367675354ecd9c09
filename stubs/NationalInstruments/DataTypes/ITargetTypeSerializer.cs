// Stand-in for the host framework's ITargetTypeSerializer: flattens types and values the way a target's runtime reads them.
namespace NationalInstruments.DataTypes
{
    public interface ITargetTypeSerializer
    {
    }
}
