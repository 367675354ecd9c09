// Stand-in for the host framework's ICompiledPanel: a VI's front panel as compiled for the runtime.
namespace NationalInstruments.ExecutionFramework
{
    public interface ICompiledPanel
    {
        string CompiledPanel { get; }

        FrontPanelType CompiledPanelType { get; }
    }
}
