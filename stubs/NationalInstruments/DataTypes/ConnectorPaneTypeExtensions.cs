// Stand-in for the host framework's connector pane attributes of method types: the pattern size and
// the thrall map, kept as attributes of the type.
namespace NationalInstruments.DataTypes
{
    public static class ConnectorPaneTypeExtensions
    {
        public const string ConnectorPaneHeightAttributeName = "NI.ConnectorPaneHeight";
        public const string ConnectorPaneWidthAttributeName = "NI.ConnectorPaneWidth";
        public const string ThrallMapAttributeName = "NI.ThrallMap";

        /// <summary>The height of the connector pane pattern (0 when not set).</summary>
        public static int GetConnectorPaneHeight(this NIType methodType) => methodType.GetAttributeValue(ConnectorPaneHeightAttributeName).Value as int? ?? 0;

        /// <summary>The width of the connector pane pattern (0 when not set).</summary>
        public static int GetConnectorPaneWidth(this NIType methodType) => methodType.GetAttributeValue(ConnectorPaneWidthAttributeName).Value as int? ?? 0;

        /// <summary>The thrall map of the method type, or null.</summary>
        public static ThrallMap GetThrallMapAttribute(this NIType methodType) => methodType.GetAttributeValue(ThrallMapAttributeName).Value as ThrallMap;
    }
}
