// Stand-in for the host framework's CompiledFrontPanel: an empty compiled front panel.
namespace NationalInstruments.ExecutionFramework
{
    public class CompiledFrontPanel : ICompiledPanel
    {
        public string CompiledPanel { get; set; } = string.Empty;

        public FrontPanelType CompiledPanelType { get; set; } = FrontPanelType.None;
    }
}
