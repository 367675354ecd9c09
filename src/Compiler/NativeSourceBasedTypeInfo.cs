using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Implementation of IJsonSourceBasedTypeInfo which allows us to query NI classes and determine their runtime names
    /// </summary>
    internal class NativeSourceBasedTypeInfo : IJsonSourceBasedTypeInfo
    {
        private readonly IEnumerable<SignatureDependency> _dependenciesToSearch;
        private readonly IPersistentCache _cache;
        private readonly ClassRuntimeNameMapping _classRuntimeNameMapping;

        /// <summary>
        /// NativeSourceBasedTypeInfo constructor.
        /// </summary>
        /// <param name="dependenciesToSearch">The set of dependencies we can search to figure out information about the types we are given.</param>
        /// <param name="cache">Cache to check for type information.</param>
        /// <param name="classRuntimeNameMapping">Mapping of NI classes to runtime names (shared across instances of this class).</param>
        public NativeSourceBasedTypeInfo(IEnumerable<SignatureDependency> dependenciesToSearch, IPersistentCache cache, ClassRuntimeNameMapping classRuntimeNameMapping)
        {
            _dependenciesToSearch = dependenciesToSearch;
            _cache = cache;
            _classRuntimeNameMapping = classRuntimeNameMapping;
        }

        /// <summary>
        /// NativeSourceBasedTypeInfo constructor.
        /// </summary>
        /// <param name="dependenciesToSearch">The set of dependencies we can search to figure out information about the types we are given.</param>
        /// <param name="cache">Cache to check for type information.</param>
        public NativeSourceBasedTypeInfo(IEnumerable<SignatureDependency> dependenciesToSearch, IPersistentCache cache) : this(dependenciesToSearch, cache, new ClassRuntimeNameMapping())
        {
        }

        internal ClassRuntimeNameMapping ClassRuntimeNameMapping => _classRuntimeNameMapping;

        /// <summary>
        /// Gets the runtime name for a given source-based NI class.
        /// </summary>
        public string GetRuntimeName(NIType sourceBasedType)
        {
            // The mapping is shared with every child created by GetChildTypeInfo, so a name
            // resolved anywhere in the tree is reused here without another search.
            if(_classRuntimeNameMapping.TryGetValue(sourceBasedType, out var runtimeName))
            {
                return runtimeName;
            }

            var dependency = FindDependency(sourceBasedType);
            if (dependency != default(SignatureDependency))
            {
                runtimeName = dependency.SpecAndQName.RuntimeName;
                _classRuntimeNameMapping[sourceBasedType] = runtimeName;
                return runtimeName;
            }
            // A class with no matching dependency is an error here. GetChildTypeInfo returns null
            // in the same case.
            throw new FailedToGetRuntimeNameException(sourceBasedType);
        }

        /// <summary>
        /// Gets child type info for a given source-based type
        /// </summary>
        public IJsonSourceBasedTypeInfo GetChildTypeInfo(NIType sourceBasedType)
        {
            var dependency = FindDependency(sourceBasedType);
            if (dependency == default(SignatureDependency))
            {
                return null;
            }

            CompileCacheEntry cachedEntry = null;
            // The write lock is held only for the lookup. It is released before the child is
            // built.
            using (_cache.AcquireWriteLock())
            {
                cachedEntry = _cache.DependenciesCache[dependency.SpecAndQName];
            }
            // A dependency with no cache entry is treated the same as no dependency.
            if (cachedEntry == null) return null;

            // The child sees only type dependencies, keyed by their signature type, and shares
            // this instance's cache and name mapping. The Where/Select query is deferred, so it
            // runs again each time the child searches.
            return new NativeSourceBasedTypeInfo(
                                cachedEntry.SignatureDependencies
                                            .Where(d => d.CompileSignature is TypeCompileSignature)
                                            .Select(d => new SignatureDependency(d.SpecAndQName, ((TypeCompileSignature)d.CompileSignature).SignatureType)), _cache, _classRuntimeNameMapping);
        }

        /// <summary>
        /// Returns a dependency from the cache given an NI class.
        /// </summary>
        private SignatureDependency FindDependency(NIType sourceBasedType)
        {
            return FindDependencyHelper(sourceBasedType, _dependenciesToSearch);
        }

        internal static SignatureDependency FindDependencyHelper(NIType sourceBasedType, IEnumerable<SignatureDependency> dependenciesToSearch)
        {
            // An exact signature match is tried first. If none is found, the first dependency
            // whose type definition name matches is used. Among duplicates the earliest entry
            // wins, and default is returned when nothing matches.
            var dependency = dependenciesToSearch.FirstOrDefault(dep => dep.Signature == sourceBasedType);
            if (dependency == default(SignatureDependency))
            {
                // If we didn't find the dependency by using the actual type, we may be in the case of a type with
                // attributes, so lets search again with only the type definition name
                dependency =
                    dependenciesToSearch.FirstOrDefault(dep => dep.Signature.GetTypeDefinitionQualifiedName().Equals(sourceBasedType.GetTypeDefinitionQualifiedName()));
            }
            
            return dependency;
        }
    }
}
