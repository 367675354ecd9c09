// Stand-in for the host framework's Refnum value: a reference number the runtime hands out.
namespace NationalInstruments.DataValues
{
    public class Refnum
    {
    }
}
