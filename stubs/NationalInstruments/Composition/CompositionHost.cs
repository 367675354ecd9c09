// Stand-in for the host framework's composition host: a MEF container over the plug-in's
// assemblies, as the host composes the plug-in.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using NationalInstruments.Core;

namespace NationalInstruments.Composition
{
    /// <summary>Composes the parts of the given assemblies (and the stand-ins) in one MEF container.</summary>
    public class CompositionHost : ICompositionHost, IDisposable
    {
        private readonly CompositionContainer _container;

        public CompositionHost(params Assembly[] assemblies)
        {
            var catalog = new AggregateCatalog(
                assemblies.Concat(new[] { typeof(CompositionHost).Assembly }).Distinct().Select(a => new AssemblyCatalog(a)));
            _container = new CompositionContainer(catalog);
            _container.ComposeExportedValue<ICompositionHost>(this);
        }

        public T CreateInstance<T>()
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            SatisfyImports(instance);
            return instance;
        }

        public T GetSharedExportedValue<T>() => _container.GetExportedValue<T>();

        public T GetSharedExportedValueOrDefault<T>() => _container.GetExportedValueOrDefault<T>();

        public IEnumerable<Lazy<T, IDictionary<string, object>>> GetExports<T>() =>
            _container.GetExports<T, IDictionary<string, object>>();

        public PlatformDispatcher Dispatcher { get; } = new PlatformDispatcher("Host UI");

        public void SatisfyImports(object part) => _container.SatisfyImportsOnce(part);

        public void Dispose() => _container.Dispose();
    }
}
