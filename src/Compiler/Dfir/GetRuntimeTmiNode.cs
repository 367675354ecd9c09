using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
	/// <summary>
	/// Node to get Tmi from a type
	/// </summary>
	public sealed class GetRuntimeTmiNode : Node, ITypePropagationImplementation
	{
        /// <summary>
        /// Gets the "type" Terminal which gets runtime Tmi from
        /// </summary>
        public Terminal TypeTerminal
        {
            get { return GetTerminalByName(TypeTerminalName); }
        }

        /// <summary>
        /// Gets the "RuntimeTmi" Output Terminal
        /// </summary>
        public Terminal RuntimeTmiTerminal
        {
            get { return GetTerminalByName(RuntimeTmiTerminalName); }
        }

        /// <summary>
        /// GetRuntimeTmiNode specific constructor
        /// </summary>
        /// <param name="parentDiagram">parent diagram</param>
        private GetRuntimeTmiNode(Diagram parentDiagram) : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, TypeTerminalName);
            // The output type is fixed to UInt32 here and again during type propagation.
            CreateTerminal(Direction.Output, PFTypes.UInt32, RuntimeTmiTerminalName);
        }

		/// <summary>
		/// Constructor that creates a GetRuntimeTmiNode node from another node copy            
		/// </summary>
		/// <param name="newParentDiagram">new parent node</param>
		/// <param name="nodeToCopy">node to copy from</param>
		/// <param name="copyInfo">copy information</param>
		private GetRuntimeTmiNode(Diagram newParentDiagram, GetRuntimeTmiNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo) { }

		/// <inheritdoc />
		protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            return new GetRuntimeTmiNode((Diagram)newParentNode, this, copyInfo);
        }

        #region Overrides

        /// <inheritdoc />
        public override bool CausesRuntimeSideEffects => false;

        /// <inheritdoc />
        public override bool CausesDfirRootInvariantSideEffects => true;

        /// <inheritdoc />
        public override bool IsYielding => false;

        /// <inheritdoc />
        public override bool ReliesOnRuntimeState => false;

        /// <inheritdoc />
        public override bool ReliesOnDfirRootInvariantState => true;

        #endregion

        /// <summary>
        /// Create the node
        /// </summary>
        /// <param name="parentDiagram">owner diagram</param>
        public static GetRuntimeTmiNode Create(Diagram parentDiagram)
        {
            Verifier.VerifyArgumentIsNotNull(parentDiagram, nameof(parentDiagram));
            return new GetRuntimeTmiNode(parentDiagram);
        }

        #region Visitor

        /// <inheritdoc />
        public override void AcceptVisitor(INodeVisitor visitor)
        {
            if (visitor is INodeVisitorNativeTargetExtensions nativeVisitor)
            {
                nativeVisitor.VisitGetRuntimeTmiNode(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }

        #endregion

        #region ITypePropagationImplementation

        /// <inheritdoc/>
        public Task DoTypePropagationAsync(Node node, ITypePropagationAccessor typePropagationAccessor, CompileCancellationToken cancellationToken)
        {
            // Input types are pulled before checking connection so the Type terminal carries its
            // wired type; an unconnected Type terminal is reported as an error by the check.
            SemanticAnalysisTools.PullInputTypes(node);
            SemanticAnalysisTools.TestRequiredTerminalConnected(TypeTerminal);
            // Reassigned on every propagation pass so the output stays UInt32 whatever the input
            // type is.
            RuntimeTmiTerminal.DataType = PFTypes.UInt32;
            return AsyncHelpers.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Terminals are looked up by these names, so renaming either one breaks TypeTerminal and
        /// RuntimeTmiTerminal.
        /// </summary>
        private static readonly string TypeTerminalName = "Type";
        private static readonly string RuntimeTmiTerminalName = "RuntimeTmi"; 
    }
}
