// Stand-in for the host framework's SortableDataItemExtensions: orders a VI's data items as its
// connector pane does.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Dfir;

namespace NationalInstruments.SourceModel
{
    public static class SortableDataItemExtensions
    {
        /// <summary>
        /// Splits <paramref name="dataItems"/> into the items on the connector pane, by connector pane
        /// index, and the others, in their order.
        /// </summary>
        public static void SortDataItemsInConnectorPaneOrder(this IEnumerable<DataItem> dataItems, out List<DataItem> connectorPaneDataItems, out List<DataItem> otherDataItems)
        {
            var items = dataItems.ToList();
            connectorPaneDataItems = items.Where(IsOnConnectorPane).OrderBy(i => i.ConnectorPaneIndex).ToList();
            otherDataItems = items.Where(i => !IsOnConnectorPane(i)).ToList();
        }

        private static bool IsOnConnectorPane(DataItem item) =>
            item.ConnectorPaneIndex >= 0 && item.ConnectorPaneConfiguration != DataItemConnectorPaneConfiguration.Private;
    }
}
