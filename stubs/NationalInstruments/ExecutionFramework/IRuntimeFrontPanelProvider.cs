// Stand-in for the host framework's IRuntimeFrontPanelProvider: gives a VI's front panel as compiled for the runtime.
namespace NationalInstruments.ExecutionFramework
{
    public interface IRuntimeFrontPanelProvider
    {
        ICompiledPanel RuntimeFrontPanel { get; }
    }
}
