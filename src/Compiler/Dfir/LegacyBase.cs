using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// A DFIR node that encapsulates an interaction with native code. There are various types of LegacyNode in
    /// DFIR. These classes are named to correspond with the type of nodes in the LabVIEW MHDD graph that they
    /// represent. Some examples are, for primitives LegacyNode, for SLs - SubCircuitNode, for DFIR Heap
    /// Access - DFIRHeapAccessNode, etc.
    /// </summary>
    public abstract class LegacyBase : Node
    {
        /// <summary>
        /// True if the legacy node is functional
        /// </summary>
        private bool _isFunctional;

        /// <summary>
        /// True if the legacy node is asynchronous
        /// </summary>
        private bool _isAsynchronous;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="diagram">the diagram this LegacyNode should reside on</param>
        /// <param name="name">name of the LegacyPrimitive, purely for debugging purposes</param>
        /// <param name="isFunctional"> Indicates if the legacy node is functional </param>
        /// <param name="isAsynchronous"> Indicates if the legacy node is asynchronous </param>
        /// <param name="terminalCount">the number of source and sink terminals needed for this LegacyPrimitive.
        /// Make sure that the attributes for each terminal are set after calling this constructor</param>
        protected LegacyBase(Diagram diagram, string name, bool isFunctional, bool isAsynchronous, int terminalCount)
            : base(diagram)
        {
            // Name is required. A negative terminal count is rejected, while zero is allowed and
            // creates no terminals.
            Verifier.VerifyArgumentIsNotNull(name, "name");

            if (terminalCount < 0)
            {
                throw new System.ArgumentOutOfRangeException("terminalCount");
            }

            this.Name = name;
            _isFunctional = isFunctional;
            _isAsynchronous = isAsynchronous;
            // Every node starts with its own empty attribute dictionary, so callers can add
            // entries without a null check.
            this.Attributes = new Dictionary<string, object>();

            // Terminals are created with an unset direction and no data type. The caller must set
            // both for each terminal after construction.
            for (int i = 0; i < terminalCount; i++)
            {
                this.CreateTerminal(Direction.Unset);
            }
        }

        /// <summary>
        /// Constructor for copying
        /// </summary>
        /// <param name="newParentDiagram">Diagram in which to place newly created copy.</param>
        /// <param name="nodeToCopy"> The node that were going to copy </param>
        /// <param name="copyInfo"> Object that holds copy-related args. </param>
        protected LegacyBase(Diagram newParentDiagram, LegacyBase nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            // Name and both flags are copied by value. The attributes go into a new dictionary, so
            // adding or removing entries on the copy leaves the original unchanged. The attribute
            // values themselves are shared, not copied.
            this.Name = nodeToCopy.Name;
            _isFunctional = nodeToCopy._isFunctional;
            _isAsynchronous = nodeToCopy._isAsynchronous;
            this.Attributes = new Dictionary<string, object>(nodeToCopy.Attributes);
        }

        /// <summary>
        /// Gets the Name of this LegacyBase
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// A dictionary to store any custom attributes of this node
        /// </summary>
        public IDictionary<string, object> Attributes { get; private set; }

        /// <summary>
        /// True if the legacy node is asynchronous, false otherwise.
        /// </summary>
        public override bool IsYielding => _isAsynchronous;

        /// <summary>
        /// Get whether child or descendant nodes read or write runtime state that effects behavior of VI outside the
        /// node tree. This includes I/O and the timing instance.
        /// </summary>
        public override bool CausesRuntimeSideEffects => !_isFunctional;

        /// <summary>
        ///  Get whether child or descendant nodes cause behavior that effects the next frame (Like connecting to a
        ///  reserved VI or setting static exec system overrides. This does NOT include anything with needs code
        ///  generated into the reserve proc, like FP Invoke-Methods (controls like, svs, etc.)
        /// </summary>
        public override bool CausesDfirRootInvariantSideEffects => !_isFunctional;

        /// <summary>
        ///  Get whether child or descendant nodes have behavior relies on runtime state that is possibly effected
        ///  outside of the node tree. This includes I/O and the timing instance.
        /// </summary>
        public override bool ReliesOnRuntimeState => !_isFunctional;

        /// <summary>
        ///  Get whether child or descendant nodes rely on state that must be setup on the reserve proc or by
        ///  other static VIs. (Like ref numbers, FP Invokemethods -- (controls like svs, etc.). This does NOT
        ///  include anything with needs code generated into the reserve proc.
        /// </summary>
        public override bool ReliesOnDfirRootInvariantState => !_isFunctional;

        /// <summary>
        /// Invokes the visitor for this node, using the overload specialized for legacy nodes if available.
        /// </summary>
        /// <param name="visitor">visitor to start</param>
        public override void AcceptVisitor(INodeVisitor visitor)
        {
            // Same dispatch pattern as the subclasses. Sealed subclasses override this method, so
            // this version runs only for subclasses that don't override it.
            var extendedVisitor = visitor as INodeVisitorNativeTargetExtensions;

            if (extendedVisitor != null)
            {
                extendedVisitor.VisitLegacyBase(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }

        /// <summary>
        /// LegacyPrimitive equivalence check
        /// </summary>
        /// <param name="compareAgainst">what to check it against</param>
        /// <returns>equality</returns>
        public override bool IsFunctionallyEquivalentTo(Node compareAgainst)
        {
            // The base Node check runs first. The cast below relies on it having passed.
            if (!base.IsFunctionallyEquivalentTo(compareAgainst))
            {
                return false;
            }

            // The base check passing is taken to mean compareAgainst is a LegacyBase, so the cast
            // succeeds.
            var castedCompAgainst = (LegacyBase)compareAgainst;

            // The count is compared first, so the Contains check proves the two attribute sets are
            // equal. Contains compares both key and value, and values are compared with their own
            // Equals.
            if ((Name != castedCompAgainst.Name) ||
                (_isFunctional != castedCompAgainst._isFunctional) ||
                (_isAsynchronous != castedCompAgainst._isAsynchronous) ||
                (Attributes.Count != castedCompAgainst.Attributes.Count) ||
                Attributes.Any(pair => !(castedCompAgainst.Attributes.Contains(pair))))
            {
                return false;
            }

            return true;
        }
    }
}
