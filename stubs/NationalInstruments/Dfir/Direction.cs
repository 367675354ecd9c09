// Stand-in for the host framework's DFIR terminal direction (seen from the diagram the terminal sits on).
namespace NationalInstruments.Dfir
{
    public enum Direction
    {
        Unset,
        Input,
        Output,
    }
}
