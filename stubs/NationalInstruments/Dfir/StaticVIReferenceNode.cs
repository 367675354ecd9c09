// Stand-in for the host framework's StaticVIReferenceNode: a node giving a (strictly typed) reference to a VI.
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Linking;

namespace NationalInstruments.Dfir
{
    public class StaticVIReferenceNode : Node
    {
        private StaticVIReferenceNode(Diagram parentDiagram, string runtimeName, ExtendedQualifiedName targetName, bool isStrict, NIType connectorPaneType)
            : base(parentDiagram)
        {
            RuntimeName = runtimeName;
            TargetName = targetName;
            IsStrict = isStrict;
            ReferencedVIConnectorPaneType = connectorPaneType;
            CreateTerminal(Direction.Output, DfirTypes.VIRefnum);
        }

        private StaticVIReferenceNode(Diagram newParentDiagram, StaticVIReferenceNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            RuntimeName = nodeToCopy.RuntimeName;
            TargetName = nodeToCopy.TargetName;
            IsStrict = nodeToCopy.IsStrict;
            ReferencedVIConnectorPaneType = nodeToCopy.ReferencedVIConnectorPaneType;
        }

        public static StaticVIReferenceNode Create(Diagram parentDiagram, string runtimeName, ExtendedQualifiedName targetName, bool isStrict, NIType referencedVIReferenceType) =>
            new StaticVIReferenceNode(parentDiagram, runtimeName, targetName, isStrict, referencedVIReferenceType);

        /// <summary>A strictly typed reference to the VI of <paramref name="dependency"/>.</summary>
        public static StaticVIReferenceNode CreateStrictlyTypedFromSignatureDependency(Diagram parentDiagram, string runtimeName, SignatureDependency dependency, NIType methodType) =>
            new StaticVIReferenceNode(parentDiagram, runtimeName, dependency.Name, true, methodType);

        public string RuntimeName { get; }

        public string RuntimeVIName => RuntimeName;

        public bool StrictlyTypedVIReference => IsStrict;

        public ExtendedQualifiedName FullTargetName => TargetName;

        public ExtendedQualifiedName TargetName { get; }

        public bool IsStrict { get; }

        /// <summary>The connector pane (method type) of the referenced VI.</summary>
        public NIType ReferencedVIConnectorPaneType { get; set; }

        public Terminal VIReferenceOutTerminal => Terminals[0];

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitStaticVIReferenceNode(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitStaticVIReferenceNodeAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new StaticVIReferenceNode((Diagram)newParentNode, this, copyInfo);
    }
}
