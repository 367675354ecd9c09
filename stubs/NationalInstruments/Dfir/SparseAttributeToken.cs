// Stand-in for the host framework's SparseAttributeToken: an attribute token that only stores elements that were set.
namespace NationalInstruments.Dfir
{
    public class SparseAttributeToken<T> : AttributeToken<T>
    {
        public SparseAttributeToken(string name)
            : base(name)
        {
        }
    }
}
