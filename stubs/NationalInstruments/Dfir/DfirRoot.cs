// Stand-in for the host framework's DfirRoot: the root of a DFIR graph (a VI or template) holding
// its block diagram, data items, name, build spec and named attribute tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Linking;
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class DfirRoot : Node
    {
        private readonly Dictionary<string, object> _tokens = new Dictionary<string, object>();
        private readonly List<DataItem> _dataItems = new List<DataItem>();
        private int _nextUniqueId;

        protected DfirRoot()
            : base((Node)null)
        {
            BlockDiagram = new Diagram(this);
        }

        /// <summary>Makes an empty root with an empty block diagram.</summary>
        public static DfirRoot Create() => new DfirRoot();

        /// <summary>Makes an empty root of the given name.</summary>
        public static DfirRoot Create(SpecAndQName specAndQName)
        {
            var root = new DfirRoot();
            root.SpecAndQName = specAndQName;
            return root;
        }

        public Diagram BlockDiagram { get; }

        public IEnumerable<Diagram> Diagrams => new[] { BlockDiagram };

        public IList<DataItem> DataItems => _dataItems.AsReadOnly();

        public SpecAndQName SpecAndQName { get; set; }

        public ExtendedQualifiedName Name => SpecAndQName?.QualifiedName;

        public BuildSpec BuildSpec
        {
            get { return SpecAndQName?.BuildSpec; }
        }

        /// <summary>The class that declares this root (for class members), else unset.</summary>
        public NIType DeclaringType { get; set; }

        public NIType GetDeclaringType() => DeclaringType;

        /// <summary>The folder relative library paths of native calls are taken from, or null.</summary>
        public string LibraryRootPath { get; set; }

        /// <summary>Which outputs may reuse which inputs' data, or null.</summary>
        public ThrallMap ThrallMap { get; set; }

        public ThrallMap GetThrallMap() => ThrallMap;

        /// <summary>The height of the connector pane pattern (from <see cref="MethodType"/>).</summary>
        public int GetConnectorPaneHeight() => MethodType.GetConnectorPaneHeight();

        /// <summary>The width of the connector pane pattern (from <see cref="MethodType"/>).</summary>
        public int GetConnectorPaneWidth() => MethodType.GetConnectorPaneWidth();

        private NIType _methodType;

        /// <summary>
        /// The type of the root as a callable method (its connector pane): as set, else a function of the root's
        /// name with a parameter per data item on the connector pane, in pane order (outputs for indicators).
        /// </summary>
        public NIType MethodType
        {
            get { return _methodType.IsUnset() && _dataItems.Any(i => i.IsOnConnectorPane) ? ConnectorPaneMethodType() : _methodType; }
            set { _methodType = value; }
        }

        private NIType ConnectorPaneMethodType()
        {
            var function = PFTypes.Factory.DefineFunction(Name?.Name.Last ?? string.Empty);
            foreach (var item in _dataItems.Where(i => i.IsOnConnectorPane).OrderBy(i => i.ConnectorPaneIndex))
            {
                if (item.IsOutput)
                {
                    function.DefineParameter(item.DataType, item.Name, NIParameterPassingRule.NotAllowed, item.ConnectorPaneOutputPassingRule);
                }
                else
                {
                    function.DefineParameter(item.DataType, item.Name, item.ConnectorPaneInputPassingRule, NIParameterPassingRule.NotAllowed);
                }
            }
            return function.CreateType();
        }

        private readonly List<SignatureDependency> _signatureDependencies = new List<SignatureDependency>();

        /// <summary>The type definitions this root depends on.</summary>
        public IEnumerable<SignatureDependency> SignatureDependencies => _signatureDependencies;

        /// <summary>Records dependencies of <paramref name="node"/> on this root.</summary>
        public void AddDependencies(Node node, IEnumerable<object> runnableExistenceDependencies = null, IEnumerable<SignatureDependency> signatureDependencies = null)
        {
            foreach (var dependency in signatureDependencies ?? Enumerable.Empty<SignatureDependency>())
            {
                if (!_signatureDependencies.Any(d => d.Name.Equals(dependency.Name)))
                {
                    _signatureDependencies.Add(dependency);
                }
            }
            foreach (var dependency in (runnableExistenceDependencies ?? Enumerable.Empty<object>()).OfType<RunnableExistenceDependency>())
            {
                _runnableExistenceDependencies.Add(dependency);
            }
        }

        #region Compile information

        private readonly List<RunnableExistenceDependency> _runnableExistenceDependencies = new List<RunnableExistenceDependency>();
        private readonly List<CodeDependency> _codeDependencies = new List<CodeDependency>();
        private readonly List<ExistenceDependency> _existenceDependencies = new List<ExistenceDependency>();

        /// <summary>What kind of item the root is; picks the compile handler.</summary>
        public DfirRootRuntimeType RuntimeType { get; set; } = DfirRootRuntimeType.FunctionType;

        public Reentrancy Reentrancy { get; set; }

        /// <summary>Whether callers inline this root.</summary>
        public bool InlineIntoCaller { get; set; }

        /// <summary>Bumped by the host whenever the meaning of the root changes.</summary>
        public long SemanticRevision { get; set; }

        public IEnumerable<RunnableExistenceDependency> RunnableExistenceDependencies => _runnableExistenceDependencies;

        public IEnumerable<CodeDependency> CodeDependencies => _codeDependencies;

        public IEnumerable<ExistenceDependency> ExistenceDependencies => _existenceDependencies;

        /// <summary>Whether the host will compile the root again when the project loads.</summary>
        public bool WillRecompileOnProjectLoad { get; set; }

        public bool IsMarkedWillRecompileOnProjectLoad() => WillRecompileOnProjectLoad;

        #endregion

        /// <summary>The name a call from this root gives the item <paramref name="identifiers"/> of component <paramref name="componentName"/>.</summary>
        public ExtendedQualifiedName MakeQualifiedNameForMethodCall(IEnumerable<string> identifiers, string componentName) =>
            ExtendedQualifiedName.CreateDefinitionName(new Core.QualifiedName(identifiers), componentName);

        internal int NextUniqueId() => ++_nextUniqueId;

        internal void AddDataItem(DataItem item) => _dataItems.Add(item);

        #region Attribute tokens

        public bool HasNamedBaseAttributeToken(AttributeDescriptor descriptor) => _tokens.ContainsKey(descriptor.Name);

        public SparseAttributeToken<T> GetOrCreateNamedSparseAttributeToken<T>(AttributeDescriptor descriptor)
        {
            if (!_tokens.TryGetValue(descriptor.Name, out var token))
            {
                token = new SparseAttributeToken<T>(descriptor.Name);
                _tokens[descriptor.Name] = token;
            }
            return (SparseAttributeToken<T>)token;
        }

        /// <summary>The token of that name; throws when it was never made.</summary>
        public SparseAttributeToken<T> GetNamedSparseAttributeToken<T>(AttributeDescriptor descriptor)
        {
            if (!_tokens.TryGetValue(descriptor.Name, out var token))
            {
                throw new KeyNotFoundException(descriptor.Name);
            }
            return (SparseAttributeToken<T>)token;
        }

        public AttributeToken<T> GetNamedAttributeToken<T>(AttributeDescriptor descriptor) => GetNamedSparseAttributeToken<T>(descriptor);

        #endregion

        internal override void AdoptChild(Node child)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDfirRoot(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitDfirRootAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) =>
            throw new NotSupportedException("A DfirRoot is not copied into another node.");
    }
}
