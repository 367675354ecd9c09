using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Used for querying information about NI classes and for aggregating type information across many sets of dependencies. 
    /// This is useful because what we know about a type in one Dfir may not be stored in the transitive dependencies 
    /// of that Dfir, but may exist in the dependencies elsewhere in the tree and can be found while descending into types.
    /// 
    /// NOTE: This class is built for use within a single compile usage, i.e. creating a single copy of this class at the start of the
    /// usage, and then destroying it at the end. This will also manage caching of runtime names for compile signatures dependencies and
    /// thus should not be reused across multiple compiles.
    /// </summary>
    internal class NativeSourceBasedTypeInfoAggregator
    {
        private readonly IEnumerable<SignatureDependency> _dependenciesToSearch;
        private readonly ClassRuntimeNameMapping _mappingForCompileSignature; // This is the mapping that all compile signatures use
        private readonly ClassRuntimeNameMapping _precomputedMapping; // This is the mapping that all MocScript types use
        private readonly IPersistentCache _cache;

        /// <summary>
        /// NativeSourceBasedTypeInfoAggregator constructor.
        /// </summary>
        /// <param name="dependenciesToSearch">The set of dependencies we can search to figure out information about the types we are given.</param>
        /// <param name="cache">Cache to check for type information.</param>
        /// <param name="precomputedMapping">Precomputed RuntimeMappings from MocScript.</param>
        public NativeSourceBasedTypeInfoAggregator(IEnumerable<SignatureDependency> dependenciesToSearch, IPersistentCache cache, ClassRuntimeNameMapping precomputedMapping)
        {
            _dependenciesToSearch = dependenciesToSearch;
            _cache = cache;
            // Each aggregator starts with an empty compile-signature mapping. Only the precomputed
            // mapping is shared across the tree.
            _mappingForCompileSignature = new ClassRuntimeNameMapping();
            _precomputedMapping = precomputedMapping;
        }

        /// <summary>
        /// Creates a set of child type info for the given source-based type
        /// </summary>
        public NativeSourceBasedTypeInfoAggregator GetChildTypeInfo(NIType sourceBasedType)
        {
            var dependency = FindDependency(sourceBasedType);
            if (dependency == default(SignatureDependency))
            {
                return null;
            }

            CompileCacheEntry cachedEntry = null;
            using (_cache.AcquireWriteLock())
            {
                cachedEntry = _cache.DependenciesCache[dependency.SpecAndQName];
            }
            if (cachedEntry == null) return null;

            // The child gets its own new compile-signature mapping but shares the precomputed
            // mapping, so names cached in the child reach the parent only through the precomputed
            // mapping.
            return new NativeSourceBasedTypeInfoAggregator(
                                cachedEntry.SignatureDependencies
                                            .Where(d => d.CompileSignature is TypeCompileSignature)
                                            .Select(d => new SignatureDependency(d.SpecAndQName, ((TypeCompileSignature)d.CompileSignature).SignatureType)), _cache, _precomputedMapping);
        }

        /// <summary>
        /// Cache a runtime name for a given source-based NI class.
        /// </summary>
        public void CacheClassRuntimeName(NIType classType, string runtimeName)
        {
            // The name is written to both mappings, so every aggregator sharing the precomputed
            // mapping can reuse it.
            _mappingForCompileSignature[classType] = runtimeName;
            _precomputedMapping[classType] = runtimeName;
        }

        /// <summary>
        /// Cache a runtime name for a given source-based NI class.
        /// </summary>
        public void CacheClassRuntimeName(NIType classType)
        {
            // A class already recorded for this instance needs no further lookup.
            if (_mappingForCompileSignature.ContainsKey(classType))
            {
                return;
            }

            // A precomputed hit is copied only into this instance's mapping. The shared mapping
            // already holds it.
            if (_precomputedMapping.TryGetValue(classType, out var runtimeName))
            {
                _mappingForCompileSignature[classType] = runtimeName;
                return;
            }

            var dependency = FindDependency(classType);
            // A class with no matching dependency is left unmapped without error.
            if (dependency != default(SignatureDependency))
            {
                runtimeName = dependency.SpecAndQName.RuntimeName;
                CacheClassRuntimeName(classType, runtimeName);
                return;
            }
        }

        /// <summary>
        /// This holds only the names cached through this instance, not every entry in the
        /// precomputed mapping.
        /// </summary>
        internal ClassRuntimeNameMapping ClassRuntimeNameMapping => _mappingForCompileSignature;

        /// <summary>
        /// Returns a dependency from the cache given an NI class.
        /// </summary>
        private SignatureDependency FindDependency(NIType classType)
        {
            return NativeSourceBasedTypeInfo.FindDependencyHelper(classType, _dependenciesToSearch);
        }
    }
}
