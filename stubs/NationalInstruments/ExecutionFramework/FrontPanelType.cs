// Stand-in for the host framework's FrontPanelType: the kind of compiled front panel a VI carries.
namespace NationalInstruments.ExecutionFramework
{
    public enum FrontPanelType
    {
        None,
        Class,
        AppBuilderDefinition,
    }
}
