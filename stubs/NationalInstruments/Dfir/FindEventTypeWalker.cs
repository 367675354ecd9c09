// Stand-in for the host framework's FindEventTypeWalker: finds the events in a (nested) event
// registration type, depth first.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public static class FindEventTypeWalker
    {
        /// <summary>The events and the clusters holding them, each before what it holds.</summary>
        public static IEnumerable<NIType> FindAllEventsAndClusters(NIType type)
        {
            var dataType = type.GetDataType();
            if (dataType.IsEvent())
            {
                yield return dataType;
            }
            else if (dataType.IsCluster())
            {
                yield return dataType;
                foreach (var found in dataType.GetFields().SelectMany(FindAllEventsAndClusters))
                {
                    yield return found;
                }
            }
        }

        /// <summary>The events only.</summary>
        public static IEnumerable<NIType> FindAllEvents(NIType type) => FindAllEventsAndClusters(type).Where(t => t.IsEvent());
    }
}
