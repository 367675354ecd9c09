// Stand-in for the host framework's IReadPoser: the reading border node of an in-place element
// structure pair, written together with its writing partner.
namespace NationalInstruments.Dfir
{
    public interface IReadPoser
    {
    }
}
