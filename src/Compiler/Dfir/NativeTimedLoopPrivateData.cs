using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.Dfir;
using ErrorType = System.Int32;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// Used to pass parameters into SignalDataTimed, and receive output.
    /// </summary>
    public class NativeTimedLoopPrivateData
    {
        /// <summary>
        /// Generate data with valid default inputs (used for dialog's private data serialization)
        /// </summary>
        /// <param name="defaultTimingInfo">Timing info based on the default time source (without dialog constants).</param>
        /// <param name="period">The period of the timing source (if software tick - Tick Timer).</param>
        /// <param name="priority">The priority of the timed loop and timing source.</param>
        /// <returns>a native timed loop private data with all of the nonvariable args set to valid defaults</returns>
        public static NativeTimedLoopPrivateData CreateWithValidDefaults(NativeTimedLoopDefaultTimingSourceInfo defaultTimingInfo, long period, int priority)
        {
            // Positional order is period, deadline, offset, start, priority, timeout, mode, source
            // type, processor, so the 0L here lands in Offset and the -1L after it lands in Start.
            // The -1 and -2 values are handed through unchanged; keep them in step with whatever
            // reads them on the target.
            return CreateForInput(defaultTimingInfo.DefaultSourceName,
                defaultTimingInfo.AlarmName,
                period,
                -1L,
                0L,
                -1L,
                priority,
                -1,
                NativeTimedLoopMode.Normal,
                defaultTimingInfo.DefaultSourceType,
                -2);
        }

        /// <summary>
        /// Generate data with valid default inputs (for left ear default input)
        /// </summary>
        public static NativeTimedLoopPrivateData CreateLeftEarDefaultInput(NativeTimedLoopDefaultTimingSourceInfo defaultTimingInfo)
        {
            // Fixed left ear defaults: a period of 1000 and a priority of 100, with every other
            // argument taken from CreateWithValidDefaults.
            return CreateWithValidDefaults(defaultTimingInfo, 1000, 100);
        }

        /// <summary>
        /// Generate data with valid default inputs (for right ear default input)
        /// </summary>
        public static NativeTimedLoopPrivateData CreateRightEarDefaultInput(NativeTimedLoopDefaultTimingSourceInfo defaultTimingInfo)
        {
            // The right ear default and the "do not change" output data are the same value, so
            // changing one changes the other.
            return CreateWithRightEarDoNotChangeInputs(defaultTimingInfo);
        }

        /// <summary>
        /// Generate data with DoNotChange inputs (for private data output)
        /// </summary>
        public static NativeTimedLoopPrivateData CreateWithRightEarDoNotChangeInputs(NativeTimedLoopDefaultTimingSourceInfo defaultTimingInfo)
        {
            // Every numeric input is -1, except timeout, which is 0, with mode DoNotChange. The
            // alarm name fills the structure name slot, just as in CreateWithValidDefaults.
            return CreateForInput(defaultTimingInfo.DefaultSourceName, defaultTimingInfo.AlarmName,
                                -1L, -1L,
                                -1L, -1L,
                                -1,
                                0, NativeTimedLoopMode.DoNotChange,
                                defaultTimingInfo.DefaultSourceType, -1);
        }

        /// <summary>
        /// Creates an instance for input into target (helper constructor -- makes it easier if we add more fields)
        /// </summary>
        public static NativeTimedLoopPrivateData CreateForInput(string sourceName, string structureName,
            long period, long deadline, long offset, long start, int priority, int timeout,
            NativeTimedLoopMode mode, string sourceType, int assignedProcessor)
        {
            // Fields not listed here (status times, wakeup reason, error, secondary source type,
            // durations, scan engine mode) keep their CLR defaults of 0, false or null. BuildValue
            // still emits them.
            return new NativeTimedLoopPrivateData()
            {
                SourceName = sourceName,
                StructureName = structureName,
                Period = period,
                Deadline = deadline,
                Start = start,
                Offset = offset,
                Priority = priority,
                Timeout = timeout,
                Mode = mode,
                SourceType = sourceType,
                AssignedProcessor = assignedProcessor
            };
        }

        /// <summary>
        /// Create from outputted private data
        /// </summary>
        /// <param name="data">The data to be unpacked</param>
        /// <returns></returns>
        public static NativeTimedLoopPrivateData CreateFromOutputData(object data)
        {
            // A null argument also fails this cast, so null input reports the same
            // ArgumentException as a non-cluster object.
            var dynCluster = data as ICluster;

            if (dynCluster == null)
            {
                throw new ArgumentException("invalid non-cluster input into CreateFromOutputData");
            }

            var value = new NativeTimedLoopPrivateData();

            // Elements are matched by name, not by position, so the cluster may list its fields in
            // any order. Fields the cluster does not carry keep their default values.
            for (int i = 0; i < dynCluster.Count; i++)
            {
                var name = dynCluster.Names[i];
                // An element name not in the field map throws KeyNotFoundException. An element
                // whose runtime type differs from the one the setter casts to (for example an
                // Int32 where ulong is expected) throws InvalidCastException, because unboxing
                // needs the exact type.
                FieldMap[name].SetterFunc(value, dynCluster[i]);
            }

            return value;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        private NativeTimedLoopPrivateData() { }

        /// <summary>
        /// The private data type used by this timed loop type (same for every instance)
        /// </summary>
        public static NIType Type => _createPrivateDataType.Value;

        /// <summary>
        /// Build a value for this native timed loop private data (used to send input)
        /// </summary>
        public object BuildValue()
        {
            // Keys and values are read from the same unchanged dictionary, so the names and values
            // stay paired. The order also matches the field order CreatePrivateDataType used to
            // define Type.
            var keys = FieldMap.Keys;
            // Select is deferred, so the getters run when DynamicCluster enumerates the values,
            // not at this line.
            var values = keys.Select(key => FieldMap[key].GetterFunc(this));

            return new DynamicCluster(keys, values);
        }

        /// <summary>
        /// Gets the type of the given field
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static NIType GetFieldType(string fieldName)
        {
            // An unknown field name throws KeyNotFoundException rather than returning a default
            // type.
            var fieldInfo = _fieldMap[fieldName];

            return fieldInfo.TypeFunc(PFTypes.Factory);
        }

        /// <summary>
        /// Time that the previous frame was supposed to end
        /// </summary>
        public ulong PreviousFrameExpectedEnd { get; private set; }

        /// <summary>
        /// Time that the previous frame actual ended
        /// </summary>
        public ulong PreviousFrameActualEnd { get; private set; }

        /// <summary>
        /// Whether the frame finished late or not
        /// </summary>
        public bool PreviousFrameFinishedLate { get; private set; }

        /// <summary>
        /// Time that the previous iteration was supposed to end
        /// </summary>
        public ulong PreviousIterationExpectedEnd { get; private set; }

        /// <summary>
        /// Time that the previous iteration actually ended
        /// </summary>
        public ulong PreviousIterationActualEnd { get; private set; }

        /// <summary>
        /// Whether the iteration finished late or not
        /// </summary>
        public bool PreviousIterationFinishedLate { get; private set; }

        /// <summary>
        /// Expected start of this iteration
        /// </summary>
        public ulong CurrentIterationExpectedStart { get; private set; }

        /// <summary>
        /// Time that this iteration started
        /// </summary>
        public ulong CurrentIterationActualStart { get; private set; }

        /// <summary>
        /// Time that the current frame started
        /// </summary>
        public ulong CurrentFrameExpectedStart { get; private set; }

        /// <summary>
        /// Time that the current frame actually started
        /// </summary>
        public ulong CurrentFrameActualStart { get; private set; }

        /// <summary>
        /// Source name
        /// </summary>
        public string SourceName { get; private set; }

        /// <summary>
        /// Structure name (name of the timed loop)
        /// </summary>
        public string StructureName { get; private set; }

        /// <summary>
        /// Period to US
        /// </summary>
        public long Period { get; private set; }

        /// <summary>
        /// Deadline in US
        /// </summary>
        public long Deadline { get; private set; }

        /// <summary>
        /// Offset in US
        /// </summary>
        public long Offset { get; private set; }

        /// <summary>
        /// Start in US
        /// </summary>
        public long Start { get; private set; }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority { get; private set; }

        /// <summary>
        /// Timeout
        /// </summary>
        public int Timeout { get; private set; }

        /// <summary>
        /// Mode of the native timed loop
        /// </summary>
        public NativeTimedLoopMode Mode { get; private set; }

        /// <summary>
        /// Wakeup reason
        /// </summary>
        public NativeTimedLoopWakeupReason WakeupReason { get; private set; }

        /// <summary>
        /// Error status
        /// </summary>
        public bool ErrorStatus { get; private set; }

        /// <summary>
        /// Error code
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Error source
        /// </summary>
        public string ErrorSource { get; private set; }

        /// <summary>
        /// Type of the timing source
        /// </summary>
        public string SourceType { get; private set; }

        /// <summary>
        /// Type of the secondary timing source
        /// </summary>
        public string SecondarySourceType { get; private set; }

        /// <summary>
        /// Timing source global end time
        /// </summary>
        public ulong GlobalEndTime { get; private set; }

        /// <summary>
        /// Timing source global start time
        /// </summary>
        public ulong GlobalStartTime { get; private set; }

        /// <summary>
        /// Frame duration
        /// </summary>
        public ulong FrameDuration { get; private set; }

        /// <summary>
        /// Iteration Duration
        /// </summary>
        public ulong IterationDuration { get; private set; }

        /// <summary>
        /// Assigned Processor -- where the thread was last run
        /// </summary>
        public int AssignedProcessor { get; private set; }

        /// <summary>
        /// IO Scan Engine mode
        /// </summary>
        public uint ScanEngineMode { get; private set; }

        /// <summary>
        /// Previous Frame Expected End element name
        /// </summary>
        public static readonly string PreviousFrameExpectedEndFieldName = "prevFrmExpEnd".NotLocalized();

        /// <summary>
        /// Previous frame status
        /// </summary>
        public static readonly string PreviousFrameActualEndFieldName = "prevFrmActEnd".NotLocalized();

        /// <summary>
        /// Frame status
        /// </summary>
        public static readonly string PreviousFrameLateFieldName = "prevFrmLate".NotLocalized();

        /// <summary>
        /// Previous Iteration Expected End element name
        /// </summary>
        public static readonly string PreviousIterationExpectedEndFieldName = "prevIterExpEnd".NotLocalized();

        /// <summary>
        /// Previous iteration status
        /// </summary>
        public static readonly string PreviousIterationActualEndFieldName = "prevIterActEnd".NotLocalized();

        /// <summary>
        /// Iteration status
        /// </summary>
        public static readonly string PreviousIterationLateFieldName = "prevIterLate".NotLocalized();
        
		/// <summary>
        /// Current iteration status
        /// </summary>
        public static readonly string ExpectedIterationStartFieldName = "ExpIterStart".NotLocalized();

        /// <summary>
        /// Current iteration status
        /// </summary>
        public static readonly string ActualIterationStartFieldName = "ActIterStart".NotLocalized();

        /// <summary>
        /// Currrent frame status
        /// </summary>
        public static readonly string ExpectedFrameStartFieldName = "ExpFrmStart".NotLocalized();

        /// <summary>
        /// Current frame status
        /// </summary>
        public static readonly string ActualFrameStartFieldName = "ActFrmStart".NotLocalized();

        /// <summary>
        /// Source name element name
        /// </summary>
        public static readonly string SourceNameFieldName = "srcName".NotLocalized();

        /// <summary>
        /// Structure name element name
        /// </summary>
        public static readonly string NameFieldName = "name".NotLocalized();

        /// <summary>
        /// Period element name
        /// </summary>
        public static readonly string PeriodFieldName = "period".NotLocalized();

        /// <summary>
        /// Deadline element name
        /// </summary>
        public static readonly string DeadlineFieldName = "deadline".NotLocalized();

        /// <summary>
        /// Offset element name
        /// </summary>
        public static readonly string OffsetFieldName = "offset".NotLocalized();

        /// <summary>
        /// Start element name
        /// </summary>
        public static readonly string StartFieldName = "start".NotLocalized();

        /// <summary>
        /// Priority element name
        /// </summary>
        public static readonly string PriorityFieldName = "priority".NotLocalized();

        /// <summary>
        /// Timeout element name
        /// </summary>
        public static readonly string TimeoutFieldName = "timeout".NotLocalized();

        /// <summary>
        /// Mode element name
        /// </summary>
        public static readonly string ModeFieldName = "mode".NotLocalized();

        /// <summary>
        /// Wakeup reason element name
        /// </summary>
        public static readonly string WakeupReasonFieldName = "wakeupR".NotLocalized();

        /// <summary>
        /// Error element name
        /// </summary>
        public static readonly string ErrorFieldName = "Error".NotLocalized();

        /// <summary>
        /// Source type element name
        /// </summary>
        public static readonly string SourceTypeFieldName = "srcType".NotLocalized();
        
		/// <summary>
        /// Secondary source type element name
        /// </summary>
        public static readonly string SecondarySourceTypeFieldName = "secondSrcType".NotLocalized();
        
		/// <summary>
        /// Global end time element name
        /// </summary>
        public static readonly string GlobalEndTimeFieldName = "globalEndTime".NotLocalized();

        /// <summary>
        /// Global start time element name
        /// </summary>
        public static readonly string GlobalStartTimeFieldName = "globalStartTime".NotLocalized();

        /// <summary>
        /// Frame duration element name
        /// </summary>
        public static readonly string FrameDurationFieldName = "frameDuration".NotLocalized();

        /// <summary>
        /// Iteration Duration element name
        /// </summary>
        public static readonly string IterationDurationFieldName = "iterDuration".NotLocalized();

        /// <summary>
        /// Thread assigned cpu element name
        /// </summary>
        public static readonly string AssignedProcessorFieldName = "assignedCpu".NotLocalized();

        /// <summary>
        /// IO scan engine mode element name
        /// </summary>
        public static readonly string ScanEngineModeFieldName = "ioScanEngineMode".NotLocalized();

        /// <summary>
        /// Field Map
        /// </summary>
        private static IDictionary<string, PrivateDataFieldInfo> FieldMap => _fieldMap;

        /// <summary>
        /// Builds field map
        /// </summary>
        public static IDictionary<string, PrivateDataFieldInfo> BuildFieldMap()
        {
            // The field name strings above are static readonly fields that are initialized in
            // textual order before _fieldMap, which calls this method. If _fieldMap were moved
            // above them, every key would still be null and the Dictionary initializer would throw
            // ArgumentNullException during type initialization. Each entry pairs a cluster element
            // type with a getter used by BuildValue and a setter used by CreateFromOutputData. The
            // setter's cast has to match the boxed type the element carries.
            return new Dictionary<string, PrivateDataFieldInfo>()
            {
                { PreviousFrameExpectedEndFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.PreviousFrameExpectedEnd, (privateData, value) => privateData.PreviousFrameExpectedEnd = (ulong)value) },
                { PreviousFrameActualEndFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.PreviousFrameActualEnd, (privateData, value) => privateData.PreviousFrameActualEnd = (ulong)value) },
                { PreviousFrameLateFieldName, new PrivateDataFieldInfo(f => f.Boolean,privateData => privateData.PreviousFrameFinishedLate, (privateData, value) => privateData.PreviousFrameFinishedLate = (bool)value) },
                { PreviousIterationExpectedEndFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.PreviousIterationExpectedEnd, (privateData, value) => privateData.PreviousIterationExpectedEnd = (ulong)value) },
                { PreviousIterationActualEndFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.PreviousIterationActualEnd, (privateData, value) => privateData.PreviousIterationActualEnd = (ulong)value) },
                { PreviousIterationLateFieldName, new PrivateDataFieldInfo(f => f.Boolean, privateData => privateData.PreviousIterationFinishedLate, (privateData, value) => privateData.PreviousIterationFinishedLate = (bool)value) },
                { ExpectedIterationStartFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.CurrentIterationExpectedStart, (privateData, value) => privateData.CurrentIterationExpectedStart = (ulong)value) },
                { ActualIterationStartFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.CurrentIterationActualStart, (privateData, value) => privateData.CurrentIterationActualStart = (ulong)value) },
                { ExpectedFrameStartFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.CurrentFrameExpectedStart, (privateData, value) => privateData.CurrentFrameExpectedStart = (ulong)value) },
                { ActualFrameStartFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.CurrentFrameActualStart, (privateData, value) => privateData.CurrentFrameActualStart = (ulong)value) },
                { SourceNameFieldName, new PrivateDataFieldInfo(f => f.String, privateData => privateData.SourceName, (privateData, value) => privateData.SourceName = (string)value) },
                { NameFieldName, new PrivateDataFieldInfo(f => f.String, privateData => privateData.StructureName, (privateData, value) => privateData.StructureName = (string)value) },
                { PeriodFieldName, new PrivateDataFieldInfo(f => f.Int64, privateData => privateData.Period, (privateData, value) => privateData.Period = (long)value) },
                { DeadlineFieldName, new PrivateDataFieldInfo(f => f.Int64, privateData => privateData.Deadline, (privateData, value) => privateData.Deadline = (long)value) },
                { OffsetFieldName, new PrivateDataFieldInfo(f => f.Int64, privateData => privateData.Offset, (privateData, value) => privateData.Offset = (long)value) },
                { StartFieldName, new PrivateDataFieldInfo(f => f.Int64, privateData => privateData.Start, (privateData, value) => privateData.Start = (long)value) },
                { PriorityFieldName, new PrivateDataFieldInfo(f => f.Int32, privateData => privateData.Priority, (privateData, value) => privateData.Priority = (int)value) },
                { TimeoutFieldName, new PrivateDataFieldInfo(f => f.Int32, privateData => privateData.Timeout, (privateData, value) => privateData.Timeout = (int)value) },
                { ModeFieldName, new PrivateDataFieldInfo(f => f.UInt32, privateData => (uint)privateData.Mode, (privateData, value) => privateData.Mode = (NativeTimedLoopMode)value) },
                { WakeupReasonFieldName, new PrivateDataFieldInfo(f => f.UInt32, privateData => (uint)privateData.WakeupReason, (privateData, value) => privateData.WakeupReason = (NativeTimedLoopWakeupReason)value) },
                { ErrorFieldName, new PrivateDataFieldInfo(f => f.Error, privateData => privateData.BuildError(), (privateData, value) => privateData.UnpackError(value)) },
                { SourceTypeFieldName, new PrivateDataFieldInfo(f => f.String, privateData => privateData.SourceType, (privateData, value) => privateData.SourceType = (string)value) },
                { SecondarySourceTypeFieldName, new PrivateDataFieldInfo(f => f.String, privateData => privateData.SecondarySourceType, (privateData, value) => privateData.SecondarySourceType = (string)value) },
                { GlobalEndTimeFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.GlobalEndTime, (privateData, value) => privateData.GlobalEndTime = (ulong)value) },
                { GlobalStartTimeFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.GlobalStartTime, (privateData, value) => privateData.GlobalStartTime = (ulong)value) },
                { FrameDurationFieldName, new PrivateDataFieldInfo(f => f.UInt64, privateData => privateData.FrameDuration, (privateData, value) => privateData.FrameDuration = (ulong)value) },
                { IterationDurationFieldName, new PrivateDataFieldInfo(f=> f.UInt64, privateData => privateData.IterationDuration, (privateData, value) => privateData.IterationDuration = (ulong)value) },
                { AssignedProcessorFieldName, new PrivateDataFieldInfo(f=> f.Int32, privateData => privateData.AssignedProcessor, (privateData, value) => privateData.AssignedProcessor = (int)value) },
                { ScanEngineModeFieldName, new PrivateDataFieldInfo(f=> f.UInt32, privateData => privateData.ScanEngineMode, (privateData, value) => privateData.ScanEngineMode = (uint)value) }
            };
        }

        /// <summary>
        /// Unpacks an error from the compiled version into the private data version
        /// </summary>
        private void UnpackError(object value)
        {
            // The error cluster is read by position: status, then code, then source. A value that
            // is not an ICluster throws InvalidCastException.
            var errCluster = (ICluster)value;
            ErrorStatus = (bool)errCluster[0];
            // ErrorType is an alias for Int32, so element 1 must be boxed as an int for this
            // unboxing to work.
            ErrorCode = (ErrorType)errCluster[1];
            ErrorSource = (string)errCluster[2];
        }

        /// <summary>
        /// Builds the error cluster
        /// </summary>
        private object BuildError()
        {
            // This builds the error element in the form that UnpackError reads back: status, code
            // and source.
            return DataServices.CreateErrorCluster(ErrorStatus, ErrorCode, ErrorSource);
        }

        /// <summary>
        /// Create the private data type
        /// </summary>
        private static NIType CreatePrivateDataType()
        {
            // This runs only once, through the Lazy in _createPrivateDataType. Every call to Type
            // returns the same cluster type, and its fields follow field map enumeration order.
            var factory = PFTypes.Factory;
            var builder = factory.DefineCluster();

            foreach (var field in FieldMap)
            {
                // Field names in the type are the dictionary keys, which is what lets
                // CreateFromOutputData look up setters by the element names it receives.
                builder.DefineField(field.Value.TypeFunc(factory), field.Key);
            }

            // The type must stay in step with BuildValue, since both enumerate the same map.
            // Adding an entry to BuildFieldMap changes both the type and the packed value.
            return builder.CreateType();
        }

        /// <summary>
        /// Field map
        /// </summary>
        private static readonly IDictionary<string, PrivateDataFieldInfo> _fieldMap = BuildFieldMap();

        /// <summary>
        /// Creates private data type -- lazy
        /// </summary>
        private static readonly Lazy<NIType> _createPrivateDataType = new Lazy<NIType>(CreatePrivateDataType);
    }
}
