// Stand-in for the host framework's EventSourceKind: where an event case's event comes from.
namespace NationalInstruments.Dfir
{
    public enum EventSourceKind
    {
        Application,
        VI,
        Control,
        Dynamic,
    }
}
