using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// An on edge node paired with a NativeTimedLoop
    /// </summary>
    public class NativeTimedLoopEar : BorderNode
    {
        ///  <summary>
        /// Creates a TimedLoopEar.
        /// </summary>
        /// <param name="parent">the parent structure.</param>
        /// <returns>the created ear node</returns>
        public static NativeTimedLoopEar CreateLeftEar(NativeTimedLoop parent)
        {
            // Input direction is what IsLeftEar tests, so left means the ear at the start of an
            // iteration.
            return new NativeTimedLoopEar(parent, Direction.Input);
        }
        ///  <summary>
        /// Creates a TimedLoopEar.
        /// </summary>
        /// <param name="parent">the parent structure.</param>
        /// <returns>the created ear node</returns>
        public static NativeTimedLoopEar CreateRightEar(NativeTimedLoop parent)
        {
            return new NativeTimedLoopEar(parent, Direction.Output);
        }

        NativeTimedLoopEar(Structure parentStructure, Direction direction) : base(parentStructure)
        {
            this.Direction = direction;
            // One input and one output terminal, both of the timed loop private data type.
            CreateStandardTerminals(direction, 1, 1, NativeTimedLoopPrivateData.Type);
            // Registration happens last, after Direction is set, because AssociateTimedLoopEar
            // reads IsLeftEar.
            ParentTimedLoop.AssociateTimedLoopEar(this);
        }

        /// <summary>
        /// Constructor that creates a NativeTimedLoopEar node from another node copy
        /// </summary>
        /// <param name="newParentStructure">new parent node</param>
        /// <param name="nodeToCopy">node to copy from</param>
        /// <param name="copyInfo">copy information</param>
        NativeTimedLoopEar(Structure newParentStructure, BorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
            // Direction must be copied before registering, or the copied ear could be registered
            // on the wrong side.
            Direction = nodeToCopy.Direction;
            ParentTimedLoop.AssociateTimedLoopEar(this);
        }

        /// <summary>
        /// The parent TimedLoop relationship
        /// </summary>
        NativeTimedLoop ParentTimedLoop => (NativeTimedLoop)this.ParentStructure;

        /// <summary>
        /// Whether this node is the left ear (i.e., is the ear at the beginning of a loop iteration)
        /// </summary>
        public bool IsLeftEar => Direction == Direction.Input;

        /// <inheritdoc />
        public override bool CausesRuntimeSideEffects => true;

        /// <inheritdoc />
        public override bool CausesDfirRootInvariantSideEffects => true;

        /// <inheritdoc />
        public override bool IsYielding => false;

        /// <inheritdoc />
        public override bool ReliesOnRuntimeState => true;

        /// <inheritdoc />
        public override bool ReliesOnDfirRootInvariantState => true;

        #region Visitor

        /// <inheritdoc />
        public override void AcceptVisitor(INodeVisitor visitor)
        {
            if (visitor is INodeVisitorNativeTargetExtensions nativeVisitor)
            {
                nativeVisitor.VisitNativeTimedLoopEar(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }

        #endregion

        #region Copying and cloning

        /// <summary>
        /// Called when the <see cref="Node" /> should be copied into a new parent.
        /// </summary>
        /// <param name="newParentNode">A <see cref="Node" /> that represents the <see cref="Diagram" /> to which the newly copied node should be added.</param>
        /// <param name="copyInfo">Cached copy information that can be used by the method.</param>
        /// <returns>A copy of this <see cref="Node" />.</returns>
        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            return new NativeTimedLoopEar((Structure)newParentNode, this, copyInfo);
        }
        #endregion
    }
}
