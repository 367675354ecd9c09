// Stand-in for the host framework's EventKind: what kind of event an event case handles.
namespace NationalInstruments.Dfir
{
    public enum EventKind
    {
        PanelEvent,
        UserEvent,
        ValueChangeEvent,
        ValueChangeWithTimeoutEvent,
        ActiveXEvent,
        DynamicContinuationEvent,
        DynamicEvent,
    }
}
