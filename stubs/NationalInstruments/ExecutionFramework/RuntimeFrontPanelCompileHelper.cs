// Stand-in for the host framework's RuntimeFrontPanelCompileHelper: the provider of a root's compiled front panel,
// which the host sets on roots that have a panel.
using System.Runtime.CompilerServices;
using NationalInstruments.Dfir;

namespace NationalInstruments.ExecutionFramework
{
    public static class RuntimeFrontPanelCompileHelper
    {
        private static readonly ConditionalWeakTable<DfirRoot, IRuntimeFrontPanelProvider> _providers = new ConditionalWeakTable<DfirRoot, IRuntimeFrontPanelProvider>();

        /// <summary>The provider of the root's compiled front panel, or null when it has none.</summary>
        public static IRuntimeFrontPanelProvider GetRuntimeFrontPanelProvider(DfirRoot dfirRoot) =>
            _providers.TryGetValue(dfirRoot, out var provider) ? provider : null;
    }
}
