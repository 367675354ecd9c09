// Stand-in for the host framework's IHasSignExtensionProperty: a primitive with a setting of whether a conversion sign-extends.
namespace NationalInstruments.Dfir
{
    public interface IHasSignExtensionProperty
    {
        bool SignExtension { get; }
    }
}
