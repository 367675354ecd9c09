// Stand-in for the host framework's CodeProcedure: which procedure of a VI a frame's code belongs to.
namespace NationalInstruments.Dfir
{
    public enum CodeProcedure
    {
        None,
        Reserve,
        Unreserve,
        Abort,
    }
}
