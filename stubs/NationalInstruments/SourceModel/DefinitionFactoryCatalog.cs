// Stand-in for the host framework's registry of definition factories (NationalInstruments.SourceModel):
// finds the static methods marked ExportDefinitionFactory and creates definitions by binding keyword.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel
{
    /// <summary>
    /// The definition factories of the given assemblies, by keyword: the factory's own name
    /// (ExportDefinitionFactory) and the keywords of its StaticBindingKeywords.
    /// </summary>
    public sealed class DefinitionFactoryCatalog
    {
        private readonly ICompositionHost _host;
        private readonly Dictionary<string, MethodInfo> _factories = new Dictionary<string, MethodInfo>();
        private readonly Dictionary<MethodInfo, List<string>> _keywordsByFactory = new Dictionary<MethodInfo, List<string>>();

        public DefinitionFactoryCatalog(ICompositionHost host, params Assembly[] assemblies)
        {
            _host = host;
            foreach (MethodInfo method in assemblies.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly)))
            {
                var export = method.GetCustomAttribute<ExportDefinitionFactoryAttribute>();
                if (export == null)
                {
                    continue;
                }
                var keywords = new List<string> { export.Name };
                keywords.AddRange(method.GetCustomAttribute<StaticBindingKeywordsAttribute>()?.Keywords ?? new string[0]);
                foreach (string keyword in keywords)
                {
                    _factories[keyword] = method;
                }
                _keywordsByFactory[method] = keywords;
            }
        }

        /// <summary>The keywords of the factory that <paramref name="keyword"/> binds to, its own name first; empty when none binds.</summary>
        public IEnumerable<string> KeywordsOf(string keyword) =>
            _factories.TryGetValue(keyword, out MethodInfo factory) ? _keywordsByFactory[factory] : Enumerable.Empty<string>();

        /// <summary>Creates a new definition for the keyword and satisfies its imports; throws when none binds to it.</summary>
        public Definition CreateDefinition(string keyword)
        {
            if (!_factories.TryGetValue(keyword, out MethodInfo factory))
            {
                throw new ArgumentException($"No definition factory binds to '{keyword}'.", nameof(keyword));
            }
            var definition = (Definition)factory.Invoke(null, new object[] { new ElementCreateInfo(_host, null) });
            _host.SatisfyImports(definition);
            return definition;
        }
    }
}
