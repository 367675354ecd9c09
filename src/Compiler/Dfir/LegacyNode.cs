using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// A DFIR node that encapsulates an interaction with native code. There are various types of LegacyNode in
    /// DFIR. These classes are named to correspond with the type of nodes in the LabVIEW MHDD graph that they
    /// represent. Some examples are, for primitives LegacyNode, for SLs - SubCircuitNode, for DFIR Heap
    /// Access - DFIRHeapAccessNode, etc.
    /// </summary>
    public sealed class LegacyNode : LegacyBase
    {
        /// <summary>
        /// Construction goes through Create. The base constructor validates name and terminalCount
        /// and creates the terminals with an unset direction.
        /// </summary>
        private LegacyNode(
            Diagram diagram,
            string name,
            string resource,
            bool isFunctional,
            bool isAsynchronous,
            int terminalCount)
            : base(diagram, name, isFunctional, isAsynchronous, terminalCount)
        {
            Resource = resource;
        }

        /// <summary>
        /// The resource string is carried over to the copy, so the copy stays equivalent to its
        /// source under IsFunctionallyEquivalentTo.
        /// </summary>
        private LegacyNode(Diagram newParentDiagram, LegacyNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            Resource = nodeToCopy.Resource;
        }

        /// <summary>
        /// Creates a new LegacyNode
        /// </summary>
        /// <param name="resource">The resource string used to identify the native resource. Used by native code translation.</param>
        /// <param name="isFunctional"> Indicates if the primitive is functional </param>
        /// <param name="isAsynchronous"> Indicates if the primitive is asynchronous </param>
        /// <param name="terminalCount">the number of source and sink terminals needed for this node. Make sure that
        /// the attributes for each terminal are set after calling this constructor</param>
        /// <param name="diagram">parent diagram for this LegacyNode</param>
        /// <param name="name">name of the LegacyNode</param>
        /// <returns>new LegacyNode instance</returns>
        public static LegacyNode Create(
            Diagram diagram, string name, string resource, bool isFunctional, bool isAsynchronous, int terminalCount)
        {
            return new LegacyNode(diagram, name, resource, isFunctional, isAsynchronous, terminalCount);
        }

        /// <summary>
        /// Create a copy of this node as a child of the given new parent.
        /// </summary>
        /// <param name="newParentNode"> The node to copy this node into. </param>
        /// <param name="copyInfo"> Object that holds copy-related args. </param>
        /// <returns> The new node. </returns>
        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            // The new parent must be a Diagram. Any other node type makes this cast throw
            // InvalidCastException.
            return new LegacyNode((Diagram)newParentNode, this, copyInfo);
        }

        /// <summary>
        /// Gets the resource for this LegacyNode
        /// </summary>
        public string Resource { get; private set; }

        /// <summary>
        /// Invokes the visitor for this node, using the overload specialized for legacy nodes if available.
        /// </summary>
        /// <param name="visitor">visitor to start</param>
        public override void AcceptVisitor(INodeVisitor visitor)
        {
            // Visitors without the native-target extension fall back to the generic base dispatch,
            // so they still see this node.
            var extendedVisitor = visitor as INodeVisitorNativeTargetExtensions;

            if (extendedVisitor != null)
            {
                // Only VisitLegacyNode is called here. VisitLegacyBase in LegacyBase.AcceptVisitor
                // is not reached for this node unless that visitor calls it.
                extendedVisitor.VisitLegacyNode(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }

        /// <summary>
        /// LegacyNode equivalence check
        /// </summary>
        /// <param name="compareAgainst">what to check it against</param>
        /// <returns>equality</returns>
        public override bool IsFunctionallyEquivalentTo(Node compareAgainst)
        {
            // The base check compares name, flags and attributes. Only the resource string is left
            // to compare here.
            if (!base.IsFunctionallyEquivalentTo(compareAgainst))
            {
                return false;
            }

            // The base check passing is taken to mean compareAgainst has this node's type, so the
            // cast succeeds.
            var castedCompAgainst = (LegacyNode)compareAgainst;
            return Resource == castedCompAgainst.Resource;
        }
    }
}
