// Stand-in for the host framework's IPropertyNodeTypePropagation: a property node decomposition that also checks
// the property nodes it accepts.
namespace NationalInstruments.Dfir.Plugin
{
    public interface IPropertyNodeTypePropagation
    {
        /// <summary>Sets messages on <paramref name="node"/> where its properties cannot be used.</summary>
        void CheckPropertyNode(PropertyNode node);
    }
}
