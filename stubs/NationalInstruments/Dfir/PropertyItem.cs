// Stand-in for the host framework's PropertyItem: one property (field path) accessed by a property node.
namespace NationalInstruments.Dfir
{
    public class PropertyItem
    {
        public PropertyItem(PropertyPath path)
        {
            Path = path;
        }

        public PropertyPath Path { get; }
    }
}
