using NationalInstruments.Core;
using NationalInstruments.Dfir;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    ///<summary>
    /// This is the TimedLoop container used in Native target Diagrams
    ///</summary>
    public class NativeTimedLoop : Loop
	{
		#region  Setting of default values

		/// <summary>Specifies the default timing source string when a new timed loop structure is created.</summary>
		public static readonly string DefaultTimingSource = TimedLoopEnums.TimingSource1kHzName;

		/// <summary>Specifies the default timing source type when a new timed loop structure is created.</summary>
		public static readonly string DefaultTimingSourceType = "1";

        #endregion

        private string _alarmName;
        private string _defaultSourceName;
        private string _defaultSourceType;
        private bool _isSourceWired;
        private bool _isStructureNameWired;
        private readonly NativeTimedStructureType _type;

        #region Creating

        /// <summary>
        /// Create a native timed loop structure
        /// </summary>
        /// <param name="parentDiagram">Parent diagram</param>
        /// <returns>new native timed loop structure</returns>
        public static NativeTimedLoop Create(Diagram parentDiagram)
        {
            // Uses "alarm" as the alarm name with the 1 kHz default source and type "1", with
            // neither source nor structure name wired.
            return Create(parentDiagram, "alarm", DefaultTimingSource, DefaultTimingSourceType);
        }

        /// <summary>
        /// Create a native timed loop structure
        /// </summary>
        /// <param name="parentDiagram">Parent diagram</param>
        /// <param name="alarmName">alarm name</param>
        /// <param name="defaultSourceName">timing source</param>
        /// <param name="defaultSourceType">timing source type</param>
        /// <returns>new native timed loop structure</returns>
        public static NativeTimedLoop Create(Diagram parentDiagram, string alarmName, string defaultSourceName, string defaultSourceType)
        {
            return Create(parentDiagram, alarmName, defaultSourceName, defaultSourceType, false, false);
        }

        /// <summary>
        /// Create a native timed loop structure
        /// </summary>
        /// <param name="parentDiagram">Parent diagram</param>
        /// <param name="alarmName">alarm name</param>
        /// <param name="defaultSourceName">timing source</param>
        /// <param name="defaultSourceType">timing source type</param>
        /// <param name="isSourceWired">is timing source wired on the node?</param>
        /// <param name="isStructureNameWired">is structure name wired on the node?</param>
        /// <returns>new native timed loop structure</returns>
        public static NativeTimedLoop Create(Diagram parentDiagram, string alarmName, string defaultSourceName, string defaultSourceType, bool isSourceWired, bool isStructureNameWired)
        {
            // Ears are created after construction because each ear registers itself with the loop
            // through AssociateTimedLoopEar.
            var node = new NativeTimedLoop(parentDiagram, alarmName, defaultSourceName, defaultSourceType, isSourceWired, isStructureNameWired, NativeTimedStructureType.TimedLoopNoFrames);
            // The left ear is the Input ear and the right ear is the Output ear; creating either
            // one twice throws.
            NativeTimedLoopEar.CreateLeftEar(node);
            NativeTimedLoopEar.CreateRightEar(node);
            return node;
        }

        /// <summary>
        /// Create a native timed loop structure by translating a loop to a timed loop.
        /// </summary>
        /// <param name="loopToClone">the loop node to be translated as loop</param>
        /// <param name="newParentDiagram">New parent diagram</param>
        /// <param name="copyInfo">copy information</param>
        /// <param name="defaultTiming">default timing info</param>
        /// <returns>new native timed loop structure</returns>
        public static NativeTimedLoop CreateFromLoopWithoutCopyingContents(Loop loopToClone, Diagram newParentDiagram, NodeCopyInfo copyInfo, NativeTimedLoopDefaultTimingSourceInfo defaultTiming)
        {
            var node = new NativeTimedLoop(newParentDiagram, loopToClone, copyInfo);
            // Border nodes are cloned after diagrams, and ears copied from a timed loop register
            // themselves while being cloned.
            node.CloneDiagrams(loopToClone, copyInfo);
            node.CloneBorderNodes(loopToClone, copyInfo);
            // A plain loop has no ears to clone, so both are created here; checking only the left
            // ear assumes both are present or both missing.
            if (node.LeftEar == null)
            {
                NativeTimedLoopEar.CreateLeftEar(node);
                NativeTimedLoopEar.CreateRightEar(node);
            }

            // Timing settings are taken from defaultTiming and not from the source loop, which may
            // not be a timed loop.
            node._alarmName = defaultTiming.AlarmName;
            node._defaultSourceName = defaultTiming.DefaultSourceName;
            node._defaultSourceType = defaultTiming.DefaultSourceType;
            node._isSourceWired = defaultTiming.IsSourceWired;
            node._isStructureNameWired = defaultTiming.IsStructureNameWired;
            return node;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Native-specific constructor
        /// </summary>
        /// <param name="parentDiagram">diagram</param>
        /// <param name="alarmName">alarm name</param>
        /// <param name="defaultSourceName">timing source</param>
        /// <param name="defaultSourceType">timing source type</param>
        /// <param name="isSourceWired">is timing source wired on the node?</param>
        /// <param name="isStructureNameWired">is structure name wired on the node?</param>
        /// <param name="type">the structure type</param>
        private NativeTimedLoop(Diagram parentDiagram, string alarmName, string defaultSourceName, string defaultSourceType, bool isSourceWired, bool isStructureNameWired, NativeTimedStructureType type) : base(parentDiagram)
        {
            _alarmName = alarmName;
            _defaultSourceName = defaultSourceName;
            _defaultSourceType = defaultSourceType;
            _isSourceWired = isSourceWired;
            _isStructureNameWired = isStructureNameWired;
            _type = type;
        }

        /// <summary>
        /// Constructor that creates a NativeTimedLoop structure from another structure copy            
        /// </summary>
        /// <param name="newParentDiagram">new parent node</param>
        /// <param name="nodeToCopy">loop to copy from</param>
        /// <param name="copyInfo">copy information</param>
        private NativeTimedLoop(Diagram newParentDiagram, Loop nodeToCopy, NodeCopyInfo copyInfo) : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            // When the source is not a NativeTimedLoop, the timing fields stay null or false and
            // the structure type keeps its default value.
            var source = nodeToCopy as NativeTimedLoop;
            if (source != null)
            {
                _alarmName = source.AlarmName;
                _defaultSourceName = source.DefaultSourceName;
                _defaultSourceType = source.DefaultSourceType;
                _isSourceWired = source.IsSourceWired;
                _isStructureNameWired = source.IsStructureNameWired;
                _type = source.StructureType;
            }
        }

        #endregion

        #region Border Node accessors and linkers

        /// <summary>
        /// Each side may be set only once; a second ear of the same direction throws
        /// InvalidOperationException.
        /// </summary>
        internal void AssociateTimedLoopEar(NativeTimedLoopEar ear)
        {
            if (ear.IsLeftEar)
            {
                if (LeftEar != null)
                {
                    throw new System.InvalidOperationException("Unexpected double set of Left TimedLoopEar");
                }

                LeftEar = ear;
            }
            else
            {
                if (RightEar != null)
                {
                    throw new System.InvalidOperationException("Unexpected double set of Right TimedLoopEar");
                }

                RightEar = ear;
            }
        }

        /// <summary>
        /// Gets the Right Ear of Native TimedLoopStructure
        /// </summary>
        public NativeTimedLoopEar RightEar { get; private set; }

        /// <summary>
        /// Gets the Left Ear of Native TimedLoopStructure
        /// </summary>
        public NativeTimedLoopEar LeftEar { get; private set; }

        #endregion

        #region Timing fields accessors

        /// <summary>
        /// Gets alarm name
        /// </summary>
        public string AlarmName
        {
            get { return _alarmName; }
        }

        /// <summary>
        /// Gets name of default timing source
        /// </summary>
        public string DefaultSourceName
        {
            get { return _defaultSourceName; }
        }

        /// <summary>
        /// Gets type of default timing source
        /// </summary>
        public string DefaultSourceType
        {
            get { return _defaultSourceType; }
        }

        /// <summary>
        /// Gets whether source terminal is wired or not
        /// </summary>
        public bool IsSourceWired
        {
            get { return _isSourceWired; }
        }

        /// <summary>
        /// Gets whether structure name terminal is wired or not
        /// </summary>
        public bool IsStructureNameWired
        {
            get { return _isStructureNameWired; }
        }

        #endregion

        /// <summary>
        /// Structure type of Native Timed Loop Structure
        /// </summary>
        public NativeTimedStructureType StructureType => _type;

        /// <summary>Gets a value indicating whether the node is yielding.</summary>
        public override bool IsYielding
        {
            // Always yielding, unlike the field accessor and runtime type nodes.
            get { return true; }
        }

        #region Visitor

        /// <inheritdoc />
        public override void AcceptVisitor(INodeVisitor visitor)
        {
            if (visitor is INodeVisitorNativeTargetExtensions nativeVisitor)
            {
                nativeVisitor.VisitNativeTimedLoop(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }

        /// <inheritdoc />
        public override Task AcceptVisitorAsync(INodeVisitor visitor)
        {
            if (visitor is INodeVisitorNativeTargetExtensions nativeVisitor)
            {
                return nativeVisitor.VisitNativeTimedLoopAsync(this);
            }
            else
            {
                return base.AcceptVisitorAsync(visitor);
            }
        }

        #endregion

        #region Equivalence

        /// <summary>
        /// Determines if two <see cref="NativeTimedLoop"/> nodes are functionally equivalent.
        /// </summary>
        /// <param name="compareAgainst">Node to compare against.</param>
        /// <returns>true if <paramref name="compareAgainst"/> is a <see cref="NativeTimedLoop"/> and it is equal to this node.</returns>
        public override bool IsFunctionallyEquivalentTo(Node compareAgainst)
        {
            if (!base.IsFunctionallyEquivalentTo(compareAgainst))
            {
                return false;
            }
            var other = compareAgainst as NativeTimedLoop;
            if (other == null)
            {
                return false;
            }
            // Strings are compared by ordinal value, so names differing only in case are not
            // equivalent.
            return other.AlarmName == this.AlarmName && other.DefaultSourceName == this.DefaultSourceName &&
                   other.DefaultSourceType == this.DefaultSourceType && other.IsSourceWired == this.IsSourceWired &&
                   other.IsStructureNameWired == this.IsStructureNameWired && other.StructureType == StructureType;
        }

        #endregion

        /// <summary>
        /// Called when the <see cref="Node" /> should be copied into a new parent.
        /// </summary>
        /// <param name="newParentNode">A <see cref="Node" /> that represents the <see cref="Diagram" /> to which the newly copied node should be added.</param>
        /// <param name="copyInfo">Cached copy information that can be used by the method.</param>
        /// <returns>A copy of this <see cref="Node" />.</returns>
        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var node = new NativeTimedLoop((Diagram) newParentNode, this, copyInfo);
            // The order is diagrams, then border nodes with ear registration, then contents, which
            // are assumed to rely on the cloned diagrams.
            node.CloneDiagrams(this, copyInfo);
            node.CloneBorderNodes(this, copyInfo);
            node.CopyContents(this, copyInfo);
            return node;
        }
    }
}
