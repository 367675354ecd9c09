// Stand-in for the host framework's IDfirTransformBase: a step of the DFIR transform list.
namespace NationalInstruments.Compiler
{
    public interface IDfirTransformBase
    {
    }
}
