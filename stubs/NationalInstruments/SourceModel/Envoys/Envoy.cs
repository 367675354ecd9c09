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
            parent?._children.Add(this);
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

        #region Project tree

        private readonly List<Envoy> _children = new List<Envoy>();

        /// <summary>The items under this one.</summary>
        public IEnumerable<Envoy> Children => _children;

        /// <summary>Whether the envoy is in a project that is open.</summary>
        public bool Rooted => Project != null && !Project.IsClosing;

        /// <summary>The kind of model the item's definition is.</summary>
        public string ModelDefinitionType { get; set; }

        /// <summary>The file the item is stored in.</summary>
        public string FilePath { get; set; }

        /// <summary>Whether the item is the definition of a component.</summary>
        public bool IsComponentDefinition { get; set; }

        /// <summary>Whether the component is used by reference (its items are not built into the caller).</summary>
        public bool IsByReference { get; set; }

        /// <summary>The items a component definition exports.</summary>
        public ICollection<Envoy> ExportedMembers { get; } = new List<Envoy>();

        public IDisposable AcquireModelReadLock() => Project.AcquireModelReadLock();

        public string GetFilePath() => FilePath;

        /// <summary>The items under this one whose names, one level each, are the identifiers of <paramref name="name"/>.</summary>
        public IEnumerable<Envoy> LocalResolve(Core.QualifiedName name)
        {
            IEnumerable<Envoy> found = new[] { this };
            foreach (var identifier in name.Identifiers)
            {
                found = found.SelectMany(e => e._children).Where(c => c.Name == identifier).ToList();
            }
            return found;
        }

        /// <summary>The items named <paramref name="name"/> under this one or under any item below it.</summary>
        public IEnumerable<Envoy> Resolve(Core.QualifiedName name) =>
            LocalResolve(name).Concat(_children.SelectMany(c => c.Resolve(name))).ToList();

        /// <summary>The component definition that owns the item (itself when it is one), or null.</summary>
        public Envoy GetOwningComponentDefinitionEnvoy()
        {
            var envoy = this;
            while (envoy != null && !envoy.IsComponentDefinition)
            {
                envoy = envoy.OwningComponent ?? envoy.Parent;
            }
            return envoy;
        }

        /// <summary>The component definition the item is a member of when it sits in the target's scope beside it.</summary>
        public Envoy OwningComponent { get; set; }

        /// <summary>The name of the component that owns the item, or null.</summary>
        public string GetComponentName() => GetOwningComponentDefinitionEnvoy()?.Name;

        public bool IsMemberExportedByComponent(Envoy member) => ExportedMembers.Contains(member);

        /// <summary>The definition of the item's file.</summary>
        public Definition ReferenceDefinition { get; set; }

        public void RemoveChild(Envoy child) => _children.Remove(child);

        /// <summary>Adds a new source file item under this one, its definition made by the factory of the create info's keyword.</summary>
        public ILockedSourceFile AddNewSourceFileReference(EnvoyCreateInfo createInfo)
        {
            var definition = new DefinitionFactoryCatalog(Host, typeof(Envoy).Assembly).CreateDefinition(createInfo.BindingKeyword.Keyword);
            var envoy = new Envoy(Project, createInfo.BindingKeyword.Keyword, this) { Name = createInfo.Name.Last, ReferenceDefinition = definition };
            definition.ReferencingEnvoy = envoy;
            return new LockedSourceFile(envoy);
        }

        private sealed class LockedSourceFile : ILockedSourceFile
        {
            public LockedSourceFile(Envoy envoy)
            {
                Envoy = envoy;
            }

            public Envoy Envoy { get; }
        }

        #endregion

        private readonly List<IModelObserver> _observers = new List<IModelObserver>();

        /// <summary>The envoy's name; a change is reported to the envoy's observers.</summary>
        public override string Name
        {
            get { return base.Name; }
            set
            {
                if (base.Name == value)
                {
                    return;
                }
                base.Name = value;
                foreach (var observer in _observers.ToList())
                {
                    observer.ModelPropertyChanged(this, nameof(Name), null);
                }
            }
        }

        /// <summary>Tells <paramref name="observer"/> of changes to this envoy until removed.</summary>
        public void AddObserver(IModelObserver observer) => _observers.Add(observer);

        public void RemoveObserver(IModelObserver observer) => _observers.Remove(observer);

        /// <summary>The envoy's name from the top of the tree down: the names of its parents, then its own.</summary>
        public Core.QualifiedName MakeAbsoluteQualifiedName()
        {
            var names = new List<string>();
            for (Envoy envoy = this; envoy != null; envoy = envoy.Parent)
            {
                if (!string.IsNullOrEmpty(envoy.Name))
                {
                    names.Insert(0, envoy.Name);
                }
            }
            return new Core.QualifiedName(names);
        }

        /// <summary>The name of the element <paramref name="identifier"/> of this envoy's definition.</summary>
        public Linking.ExtendedQualifiedName CreateContentExtendedQualifiedName(Linking.ContentId identifier) =>
            CreateSubContentExtendedQualifiedName(identifier, null);

        /// <summary>The name of the part <paramref name="subpartId"/> of the element <paramref name="identifier"/> of this envoy's definition.</summary>
        public Linking.ExtendedQualifiedName CreateSubContentExtendedQualifiedName(Linking.ContentId identifier, string subpartId) =>
            Linking.ExtendedQualifiedName.CreateName(MakeAbsoluteQualifiedName(), GetComponentName() ?? Linking.ExtendedQualifiedName.NoComponent,
                string.Empty, identifier, subpartId);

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
