// Stand-in for the host framework's EventSpec: one event an event structure handles, and the case
// (diagram) that handles it.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class EventSpec
    {
        public int DiagramIndex { get; set; }
        public int EventCode { get; set; }
        public bool IsFilterable { get; set; }
        public bool IsNotifiable { get; set; }
        public EventKind EventKind { get; set; }
        public EventSourceKind EventSourceKind { get; set; }
        public bool LimitInstances { get; set; }
        public int InstanceLimit { get; set; }
        public int PanelEventSourceId { get; set; }
        public int DynamicEventSourceId { get; set; }
        public int DynamicEventIndex { get; set; }

        /// <summary>The type of the event's data (an array of it, one element per event).</summary>
        public NIType EventDataType { get; set; }
    }
}
