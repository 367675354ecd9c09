// Stand-in for the host framework's ProgressToken: reports the progress of a long operation.
namespace NationalInstruments.Compiler
{
    public class ProgressToken
    {
    }
}
