// Stand-in for the host framework's TagRefnum value: a reference number that is also named by a tag.
namespace NationalInstruments.DataValues
{
    public class TagRefnum : Refnum
    {
    }
}
