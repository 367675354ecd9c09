using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// A no-op implementation of <see cref="INodeVisitorNativeTargetExtensions"/> that visits all of the base
    /// DFIR nodes by calling the DFIR node visitor implementation.
    /// </summary>
    public abstract class NodeVisitorNativeTargetExtensions : NodeVisitor, INodeVisitorNativeTargetExtensions
    {
        /// <summary>
        /// Visits a native timed loop.
        /// </summary>
        /// <param name="nativeTimedLoop">The loop node.</param>
        protected virtual Task VisitNativeTimedLoopAsync(NativeTimedLoop nativeTimedLoop)
        {
            // By default a native timed loop is visited as an ordinary loop. Override this to
            // handle timing-specific behavior.
            return VisitLoopAsync(nativeTimedLoop);
        }

        /// <summary>
        /// Visits a native timed loop.
        /// </summary>
        /// <param name="nativeTimedLoop">The loop node.</param>
        protected virtual void VisitNativeTimedLoop(NativeTimedLoop nativeTimedLoop)
        {
            // The synchronous counterpart falls back to VisitLoop in the same way.
            VisitLoop(nativeTimedLoop);
        }

        /// <summary>
        /// Visits a native timed loop ear.
        /// </summary>
        /// <param name="nativeTimedLoopEar">The native timed loop ear.</param>
        protected virtual void VisitNativeTimedLoopEar(NativeTimedLoopEar nativeTimedLoopEar)
        {
            // The ear is treated as a plain border node unless overridden.
            VisitBorderNode(nativeTimedLoopEar);
        }

        /// <summary>
        /// Visits a get runtime TMI node.
        /// </summary>
        /// <param name="getRuntimeTmiNode">The get runtime TMI node.</param>
        protected virtual void VisitGetRuntimeTmiNode(GetRuntimeTmiNode getRuntimeTmiNode)
        {
            // No more specific base visit exists for these nodes, so they reach the generic
            // VisitNode.
            VisitNode(getRuntimeTmiNode);
        }

        /// <summary>
        /// Visits a Class Field Accessor node.
        /// </summary>
        /// <param name="fieldAccessor">The Field Accessor node to visit.</param>
        protected virtual void VisitClassFieldAccessor(ValueClassFieldAccessorNode fieldAccessor)
        {
            VisitNode(fieldAccessor);
        }

        /// <summary>
        /// Visits the DFIR nodes that were converted from legacy nodes visits.  These are not a closed class 
        /// hierarchy, but are a subset of nodes that are not represented in DFIR.  The majority of the nodes
        /// are no longer supported and have been re-implemented as DFIR nodes.  The only two compiled nodes
        /// are Setless Sticky DSR (Tab Control) and the Datalog ToString node (as as result of using the To String node
        /// on a datalog reference.
        /// </summary>
        /// <param name="legacyBase">The base for converted legacy nodes.</param>
        protected virtual void VisitLegacyBase(LegacyBase legacyBase)
        {
            // LegacyNode and LegacyPrimitive both route through here. Overriding VisitLegacyBase
            // alone catches both kinds.
            VisitNode(legacyBase);
        }

        /// <summary>
        /// Visits the DFIR nodes that were converted from legacy nodes visits.  These are not a closed class 
        /// hierarchy, but are a subset of nodes that are not represented in DFIR.
        /// </summary>
        /// <param name="legacyNode">The base for converted legacy nodes on the block diagram.</param>
        protected virtual void VisitLegacyNode(LegacyNode legacyNode)
        {
            VisitLegacyBase(legacyNode);
        }

        /// <summary>
        /// Visits the DFIR nodes that were converted from legacy nodes visits.  These are not a closed class 
        /// hierarchy, but are a subset of nodes that are not represented in DFIR.
        /// </summary>
        /// <param name="legacyPrimitive">The base for converted legacy primitive nodes.</param>
        protected virtual void VisitLegacyPrimitive(LegacyPrimitive legacyPrimitive)
        {
            VisitLegacyBase(legacyPrimitive);
        }

        #region INodeVisitorNativeTargetExtensions implementation

        /// <summary>
        /// These explicit implementations only forward to the protected virtuals. Derived visitors
        /// override the protected members, which never appear on the public surface.
        /// </summary>
        Task INodeVisitorNativeTargetExtensions.VisitNativeTimedLoopAsync(NativeTimedLoop nativeTimedLoop)
        {
            return this.VisitNativeTimedLoopAsync(nativeTimedLoop);
        }

        void INodeVisitorNativeTargetExtensions.VisitNativeTimedLoop(NativeTimedLoop nativeTimedLoop)
        {
            this.VisitNativeTimedLoop(nativeTimedLoop);
        }

        void INodeVisitorNativeTargetExtensions.VisitNativeTimedLoopEar(NativeTimedLoopEar nativeTimedLoopEar)
        {
            this.VisitNativeTimedLoopEar(nativeTimedLoopEar);
        }

        void INodeVisitorNativeTargetExtensions.VisitGetRuntimeTmiNode(GetRuntimeTmiNode getRuntimeTmiNode)
        {
            this.VisitGetRuntimeTmiNode(getRuntimeTmiNode);
        }

        void INodeVisitorNativeTargetExtensions.VisitClassFieldAccessor(ValueClassFieldAccessorNode fieldAccessor)
        {
            this.VisitClassFieldAccessor(fieldAccessor);
        }

        void INodeVisitorNativeTargetExtensions.VisitLegacyBase(LegacyBase legacyBase)
        {
            this.VisitLegacyBase(legacyBase);
        }

        void INodeVisitorNativeTargetExtensions.VisitLegacyNode(LegacyNode legacyNode)
        {
            this.VisitLegacyNode(legacyNode);
        }

        void INodeVisitorNativeTargetExtensions.VisitLegacyPrimitive(LegacyPrimitive legacyPrimitive)
        {
            this.VisitLegacyPrimitive(legacyPrimitive);
        }
        #endregion
    }
}
