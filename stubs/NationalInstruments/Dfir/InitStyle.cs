// Stand-in for the host framework's InitStyle: how a feedback node gets its initial value.
namespace NationalInstruments.Dfir
{
    public enum InitStyle
    {
        Feedback,
        Inherited,
    }
}
