// Stand-in for the host framework's dependencies cache: compile cache entries and dynamic API dependencies, in memory.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Compiler
{
    public class DependenciesCache
    {
        private readonly Dictionary<SpecAndQName, CompileCacheEntry> _entries = new Dictionary<SpecAndQName, CompileCacheEntry>();
        private readonly Dictionary<SpecAndQName, List<SpecAndQName>> _dynamicApiDependencies = new Dictionary<SpecAndQName, List<SpecAndQName>>();

        /// <summary>The entry of an item, or null when it has none.</summary>
        public CompileCacheEntry this[SpecAndQName specAndQName]
        {
            get
            {
                lock (_entries)
                {
                    return _entries.TryGetValue(specAndQName, out var entry) ? entry : null;
                }
            }
            set
            {
                lock (_entries)
                {
                    _entries[specAndQName] = value;
                }
            }
        }

        /// <summary>Records that the dynamic API <paramref name="api"/> depends on <paramref name="dependency"/>.</summary>
        public void AddDynamicApiDependency(SpecAndQName api, SpecAndQName dependency)
        {
            lock (_dynamicApiDependencies)
            {
                if (!_dynamicApiDependencies.TryGetValue(api, out var list))
                {
                    _dynamicApiDependencies[api] = list = new List<SpecAndQName>();
                }
                list.Add(dependency);
            }
        }

        /// <summary>What the dynamic API <paramref name="api"/> depends on.</summary>
        public IEnumerable<SpecAndQName> GetDynamicApiDependency(SpecAndQName api)
        {
            lock (_dynamicApiDependencies)
            {
                return _dynamicApiDependencies.TryGetValue(api, out var list) ? list.ToList() : Enumerable.Empty<SpecAndQName>();
            }
        }
    }
}
