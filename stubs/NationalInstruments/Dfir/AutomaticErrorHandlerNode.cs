// Stand-in for the host framework's AutomaticErrorHandlerNode: reports an error that reaches it unhandled.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class AutomaticErrorHandlerNode : Node
    {
        private AutomaticErrorHandlerNode(Diagram parentDiagram, bool showErrors)
            : base(parentDiagram)
        {
            ShowErrors = showErrors;
            CreateTerminal(Direction.Input, PFTypes.Error, "error in");
        }

        private AutomaticErrorHandlerNode(Diagram newParentDiagram, AutomaticErrorHandlerNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            ShowErrors = nodeToCopy.ShowErrors;
        }

        public static AutomaticErrorHandlerNode Create(Diagram parentDiagram, bool showErrors) => new AutomaticErrorHandlerNode(parentDiagram, showErrors);

        public bool ShowErrors { get; }

        /// <summary>Whether the node reports to the trace that an error came out.</summary>
        public bool TraceErrorOutOccurred { get; set; }

        public Terminal ErrorInputTerminal => Terminals[0];

        public override bool CausesRuntimeSideEffects => true;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitAutomaticErrorHandlerNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new AutomaticErrorHandlerNode((Diagram)newParentNode, this, copyInfo);
    }
}
