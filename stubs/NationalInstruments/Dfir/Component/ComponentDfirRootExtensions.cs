// Stand-in for the host framework's access to the component a root builds; the host sets it when it builds the root.
using System.Runtime.CompilerServices;

namespace NationalInstruments.Dfir.Component
{
    public static class ComponentDfirRootExtensions
    {
        private static readonly ConditionalWeakTable<DfirRoot, ComponentRoot> _components = new ConditionalWeakTable<DfirRoot, ComponentRoot>();

        /// <summary>The component the root builds, or null when it builds none.</summary>
        public static ComponentRoot GetComponentRoot(this DfirRoot dfirRoot) => _components.TryGetValue(dfirRoot, out var component) ? component : null;

        public static void SetComponentRoot(this DfirRoot dfirRoot, ComponentRoot component)
        {
            _components.Remove(dfirRoot);
            _components.Add(dfirRoot, component);
        }
    }
}
