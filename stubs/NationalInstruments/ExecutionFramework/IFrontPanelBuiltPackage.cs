// Stand-in for the host framework's IFrontPanelBuiltPackage: a built package that carries a compiled front panel.
namespace NationalInstruments.ExecutionFramework
{
    public interface IFrontPanelBuiltPackage : IBuiltPackage
    {
        string FrontPanel { get; }

        FrontPanelType FrontPanelType { get; }
    }
}
