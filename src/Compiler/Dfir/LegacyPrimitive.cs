using NationalInstruments.Dfir;
using NationalInstruments.LiveUI;
using NationalInstruments.NativeTarget.Compiler.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// A DFIR node that encapsulates an interaction with native code. There are various types of LegacyNode in
    /// DFIR. These classes are named to correspond with the type of nodes in the LabVIEW MHDD graph that they
    /// represent. Some examples are, for primitives LegacyNode, for SLs - SubCircuitNode, for DFIR Heap
    /// Access - DFIRHeapAccessNode, etc.
    /// </summary>
    public sealed class LegacyPrimitive : LegacyBase
    {
        /// <summary>
        /// Construction goes through Create. ResourceId is the only state added on top of
        /// LegacyBase.
        /// </summary>
        private LegacyPrimitive(
            Diagram diagram,
            string name,
            int resourceId,
            bool isFunctional,
            bool isAsynchronous,
            int terminalCount)
            : base(diagram, name, isFunctional, isAsynchronous, terminalCount)
        {
            ResourceId = resourceId;
        }

        /// <summary>
        /// The resource ID is copied so the copy compares equal to its source.
        /// </summary>
        private LegacyPrimitive(Diagram newParentDiagram, LegacyPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            ResourceId = nodeToCopy.ResourceId;
        }

        /// <summary>
        /// Creates a new LegacyPrimitive and sets isFunctional, isAsynchronous, and resourceId
        /// </summary>
        /// <param name="diagram">parent diagram for this LegacyPrimitive</param>
        /// <param name="name">name of the LegacyPrimitive</param>
        /// <param name="resourceId">resource ID used to identify the LegacyPrimitive. Used by native code translation.</param>
        /// <param name="isFunctional"> Indicates if the legacy node is functional </param>
        /// <param name="isAsynchronous"> Indicates if the legacy node is asynchronous </param>
        /// <param name="terminalCount">the number of source and sink terminals needed for this LegacyPrimitive. Make sure that the attributes for each terminal are set after calling this constructor</param>
        /// <returns>new LegacyPrimitive instance</returns>
        public static LegacyPrimitive Create(
            Diagram diagram,
            string name,
            int resourceId,
            bool isFunctional,
            bool isAsynchronous,
            int terminalCount)
        {
            return new LegacyPrimitive(diagram, name, resourceId, isFunctional, isAsynchronous, terminalCount);
        }

        /// <summary>
        /// Creates a new LegacyPrimitive described by how it is reached, and keeps that description. It relies on
        /// runtime state (it is not functional); a polled primitive waits on its input, so it is asynchronous and has an
        /// input terminal before its output terminal, while any other has its output terminal only.
        /// </summary>
        /// <param name="diagram">parent diagram for this LegacyPrimitive</param>
        /// <param name="name">name of the LegacyPrimitive</param>
        /// <param name="resourceId">resource ID used to identify the LegacyPrimitive. Used by native code translation.</param>
        /// <param name="ioParam">Indicates if the primitive does I/O</param>
        /// <param name="fpgaCompatible">Indicates if the primitive can run on FPGA</param>
        /// <param name="accessScope">Whether the primitive is polled or reached programmatically</param>
        /// <returns>new LegacyPrimitive instance</returns>
        public static LegacyPrimitive Create(
            Diagram diagram,
            string name,
            int resourceId,
            bool ioParam,
            bool fpgaCompatible,
            LiveAccessScope accessScope)
        {
            bool polled = accessScope == LiveAccessScope.Pollable;
            return new LegacyPrimitive(diagram, name, resourceId, false, polled, polled ? 2 : 1)
            {
                IoParam = ioParam,
                FpgaCompatible = fpgaCompatible,
                AccessScope = accessScope,
            };
        }

        /// <summary>
        /// Gets whether this LegacyPrimitive does I/O, as it was created.
        /// </summary>
        public bool IoParam { get; private set; }

        /// <summary>
        /// Gets whether this LegacyPrimitive can run on FPGA, as it was created.
        /// </summary>
        public bool FpgaCompatible { get; private set; }

        /// <summary>
        /// Gets how this LegacyPrimitive is reached, as it was created.
        /// </summary>
        public LiveAccessScope AccessScope { get; private set; }

        /// <summary>
        /// Create a copy of this node as a child of the given new parent.
        /// </summary>
        /// <param name="newParentNode"> The node to copy this node into. </param>
        /// <param name="copyInfo"> Object that holds copy-related args. </param>
        /// <returns> The new node. </returns>
        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            // The new parent must be a Diagram, or this cast throws.
            return new LegacyPrimitive((Diagram)newParentNode, this, copyInfo);
        }

        /// <summary>
        /// Gets the ResourceId for this LegacyPrimitive
        /// </summary>
        public int ResourceId { get; private set; }

        /// <summary>
        /// Invokes the visitor for this node, using the overload specialized for legacy nodes if available.
        /// </summary>
        /// <param name="visitor">visitor to start</param>
        public override void AcceptVisitor(INodeVisitor visitor)
        {
            var extendedVisitor = visitor as INodeVisitorNativeTargetExtensions;

            if (extendedVisitor != null)
            {
                // Dispatches to the primitive-specific overload only. Visitors without the
                // extension fall through to the base dispatch.
                extendedVisitor.VisitLegacyPrimitive(this);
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
            // Name, flags and attributes are checked by the base class. Two primitives also need
            // the same resource ID to count as equivalent.
            if (!base.IsFunctionallyEquivalentTo(compareAgainst))
            {
                return false;
            }

            // The base check passing is taken to mean compareAgainst has this node's type, so the
            // cast succeeds.
            var castedCompAgainst = (LegacyPrimitive)compareAgainst;
            return ResourceId == castedCompAgainst.ResourceId;
        }
    }
}
