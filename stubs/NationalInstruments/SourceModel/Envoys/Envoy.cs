// Stand-in for the host framework's envoy (NationalInstruments.SourceModel.Envoys.Envoy): the
// handle of a project item; its services come from the EnvoyServiceFactory exports bound to its keyword.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel.Envoys
{
    /// <summary>A project item's handle. Services are created on first query and attached to it.</summary>
    public class Envoy : Element
    {
        private readonly List<EnvoyService> _services = new List<EnvoyService>();
        private readonly HashSet<Lazy<EnvoyServiceFactory, IDictionary<string, object>>> _created =
            new HashSet<Lazy<EnvoyServiceFactory, IDictionary<string, object>>>();
        private List<Lazy<EnvoyServiceFactory, IDictionary<string, object>>> _factories;

        public Envoy(Project project, string keyword, Envoy parent = null)
        {
            Project = project;
            Keyword = keyword;
            Parent = parent;
        }

        public Project Project { get; }

        public ICompositionHost Host => Project.Host;

        /// <summary>The binding keyword that selects the service factories (BindsToKeyword).</summary>
        public string Keyword { get; }

        public Envoy Parent { get; }

        /// <summary>The scope the envoy lives in (its parent envoy here).</summary>
        public Envoy ParentScope => Parent;

        /// <summary>
        /// The services of this envoy that are <typeparamref name="T"/>, creating and attaching those
        /// whose factory exports a service type assignable to T and binds to this envoy's keyword.
        /// </summary>
        public IEnumerable<T> QueryService<T>()
        {
            if (_factories == null)
            {
                _factories = Host.GetExports<EnvoyServiceFactory>()
                    .Where(f => f.Metadata.TryGetValue("Keyword", out object k) && (string)k == Keyword).ToList();
            }
            foreach (var factory in _factories)
            {
                if (!_created.Contains(factory) && factory.Metadata.TryGetValue("ServiceType", out object t) && typeof(T).IsAssignableFrom((Type)t))
                {
                    _created.Add(factory);
                    EnvoyService service = factory.Value.CreateServiceForEnvoy();
                    _services.Add(service);
                    service.Attach(this);
                }
            }
            return _services.OfType<T>().ToList();
        }

        /// <summary>The services that are <typeparamref name="T"/> of this envoy, then of its parents.</summary>
        public IEnumerable<T> QueryInheritedService<T>()
        {
            for (Envoy envoy = this; envoy != null; envoy = envoy.Parent)
            {
                foreach (T service in envoy.QueryService<T>())
                {
                    yield return service;
                }
            }
        }

        /// <summary>Detaches every service, as when the item leaves the project.</summary>
        public void DetachServices()
        {
            foreach (EnvoyService service in _services)
            {
                service.Detach(this);
            }
            _services.Clear();
            _created.Clear();
        }
    }
}
