// Stand-in for the host framework's element of a PropertyPath.
namespace NationalInstruments.Dfir
{
    public sealed class PropertyPathElement
    {
        public PropertyPathElement(string memberName)
        {
            MemberName = memberName;
        }

        public string MemberName { get; }
    }
}
