// Stand-in for the host framework's EventInteropUtilities: the runtime engine's numbering of events.
// A native event code is the event code with bit 30 set for filter events and bit 29 for notify events;
// an instance limit is kept as is; a dynamic event's native index counts the clusters before it too.
using System.Collections.Generic;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public static class EventInteropUtilities
    {
        public static uint NativeEventCodeFromEventCode(int eventCode, bool isFilterable, bool isNotifiable) =>
            (uint)eventCode | (isFilterable ? 1u << 30 : 0u) | (isNotifiable ? 1u << 29 : 0u);

        public static int NativeInstanceLimitFromInstanceLimit(int instanceLimit) => instanceLimit;

        /// <summary>The position among <paramref name="eventsAndClusters"/> of event <paramref name="eventIndex"/> of <paramref name="events"/>.</summary>
        public static int NativeEventIndexFromEventIndex(int eventIndex, IList<NIType> eventsAndClusters, IList<NIType> events) =>
            eventIndex < 0 || eventIndex >= events.Count ? -1 : eventsAndClusters.IndexOf(events[eventIndex]);
    }
}
