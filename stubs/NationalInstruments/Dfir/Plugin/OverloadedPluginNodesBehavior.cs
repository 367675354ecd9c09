// Stand-in for the host framework's OverloadedPluginNodesBehavior: which plug-in wins when several decompose a node.
namespace NationalInstruments.Dfir.Plugin
{
    public enum OverloadedPluginNodesBehavior
    {
        PreferNuggetPlugins,
        PreferFrameworkPlugins,
    }
}
