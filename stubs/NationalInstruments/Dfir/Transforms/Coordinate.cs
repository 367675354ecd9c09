// Stand-in for the host framework's Coordinate: the coordinate system a CORDIC computes in.
namespace NationalInstruments.Dfir.Transforms
{
    public enum Coordinate
    {
        Polar,
        Rectangular,
    }
}
