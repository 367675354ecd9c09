// Stand-in for the host framework's RefnumOrTag: whether a refnum class is a refnum or a tag.
namespace NationalInstruments.DataTypes
{
    public enum RefnumOrTag
    {
        Refnum,
        Tag,
        TagRefnum,
    }
}
