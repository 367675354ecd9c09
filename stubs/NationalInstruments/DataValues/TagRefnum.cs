// Stand-in for the host framework's TagRefnum value: a reference number that is also named by a tag.
namespace NationalInstruments.DataValues
{
    public class TagRefnum : Refnum
    {
        public TagRefnum(long value, string tag)
            : base(value)
        {
            Tag = tag;
        }

        public string Tag { get; }
    }
}
