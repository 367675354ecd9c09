// Stand-in for the host framework's DataItemConnectorPaneConfiguration: how a data item sits on the connector pane.
namespace NationalInstruments.Dfir
{
    public enum DataItemConnectorPaneConfiguration
    {
        Private,
        Hidden,
        Control,
        Indicator,
        FrontPanelInputOutput,
    }
}
