// Stand-in for the host framework's AttributeDescriptor: names an attribute token kept on a DfirRoot.
namespace NationalInstruments.Dfir
{
    public sealed class AttributeDescriptor
    {
        public AttributeDescriptor(string name, bool isSparse)
        {
            Name = name;
            IsSparse = isSparse;
        }

        public string Name { get; }

        public bool IsSparse { get; }
    }
}
