using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;

using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Plugin;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Marshaling;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// This class is responsible for serializing DFIR to NI-Script. 
    /// Since we live in a strange world where our editor deserializes NI-Script, we are actually serializing
    /// for deserialization by VIDE.
    /// </summary>
    public class JSONSerializer : NodeVisitor, INodeVisitorNativeTargetExtensions, IDisposable
    {
        #region JSON KEYS

        /// <summary>
        /// Json type
        /// </summary>
        internal const string JNType = "t";

        /// <summary>
        /// Json hard breakpoint
        /// </summary>
        internal const string JNHardBreakpoint = "hb";

        /// <summary>
        /// Json terminal output
        /// </summary>
        internal const string JNTerminalOutput = "o";

        /// <summary>
        /// Json terminal input
        /// </summary>
        internal const string JNTerminalInput = "i";

        /// <summary>
        /// Json terminal id
        /// </summary>
        internal const string JNTerminalId = "I";

        /// <summary>
        /// Json terminal type
        /// </summary>
        internal const string JNTerminalType = "T";

        /// <summary>
        /// Json terminal name
        /// </summary>
        internal const string JNTerminalName = "N";

        /// <summary>
        /// Json private data control type
        /// </summary>
        internal const string JNPrivateDataControlType = "pdc";

        /// <summary>
        /// Json parent class type
        /// </summary>
        internal const string JNParentClassType = "pc";

        /// <summary>
        /// Json source identifier
        /// </summary>
        internal const string JNSourceIdentifier = "S";

        /// <summary>
        /// Json diagram nodes
        /// </summary>
        internal const string JNDiagramNodes = "N";

        /// <summary>
        /// Json diagram border nodes
        /// </summary>
        internal const string JNDiagramBorderNodes = "B";

        /// <summary>
        /// Json diagram wires
        /// </summary>
        internal const string JNDiagramWires = "W";

        /// <summary>
        /// Json wire terminals
        /// </summary>
        internal const string JNWireTerminals = "T";

        /// <summary>
        /// Json VI name
        /// </summary>
        internal const string JNVIName = "name";

        /// <summary>
        /// Json method call name
        /// </summary>
        internal const string JNMethodCallName = "name";

        /// <summary>
        /// Json call parent method
        /// </summary>
        internal const string JNCallParentMethod = "cpm";

        /// <summary>
        /// Json adaptive in-placeness call
        /// </summary>
        internal const string JNAdaptiveInplacenessCall = "adapt";

        /// <summary>
        /// Json is static?
        /// </summary>
        internal string JNIsStaticMethod = "isStatic";

        /// <summary>
        /// Json parameter flag
        /// </summary>
        internal string JNParameterFlag = "prmFlag";

        /// <summary>
        /// Json parameter terminal info
        /// </summary>
        internal string JNParamTerminalInfo = "prmTrmInf";

        /// <summary>
        /// Json method parameters
        /// </summary>
        internal string JNMethodParameters = "mthParams";

        /// <summary>
        /// Json is optional parameter?
        /// </summary>
        internal string JNIsOptionalParam = "isOptPrm";

        /// <summary>
        /// Register for events JSON input event code
        /// </summary>
        internal const string JNRegisterForEventsInputEventCode = "E";
        
        /// <summary>
        /// Register for events JSON input event number parameters
        /// </summary>
        internal const string JNRegisterForEventsInputEventNumParameters = "EP";

        /// <summary>
        /// Register for events JSON input event flags
        /// </summary>
        internal const string JNRegisterForEventsInputEventFlags = "EF";

        /// <summary>
        /// Json method call should preallocate
        /// </summary>
        internal const string JNMethodCallShouldPreallocate = "pre";

        /// <summary>
        /// Indicates that a reference should be allocated prior to launching a call that is not known to implement reference counting.
        /// </summary>
        internal const string JNReserveCloneForStatelessCallee = "ddreserveclone";

        /// <summary>
        /// Json PTab
        /// </summary>
        internal const string JNPTab = "PT";

        /// <summary>
        /// Json CPTM flags
        /// </summary>
        internal const string JNCPTMFlags = "CF";

        /// <summary>
        /// Json NG position
        /// </summary>
        internal const string JNNGPos = "pos";
        
        /// <summary>
        /// Json CPTM pattern
        /// </summary>
        internal const string JNCPTMPattern = "CP";

        /// <summary>
        /// Json is interop?
        /// </summary>
        internal const string JNIsInterop = "In";

        /// <summary>
        /// Json CPTM number of elements
        /// </summary>
        internal const string JNCPTMNumberOfElements = "nE";

        /// <summary>
        /// Json VI reentrancy
        /// </summary>
        internal const string JNVIReentrancy = "r";

        /// <summary>
        /// Json VI is debuggable?
        /// </summary>
        internal const string JNVIIsDebuggable = "d";

        /// <summary>
        /// Json VI thrall map
        /// </summary>
        internal const string JNVIThrallMap = "thrallMap";

        /// <summary>
        /// Json thrall map thrall index
        /// </summary>
        internal const string JNThrallMapThrallIndex = "t";

        /// <summary>
        /// Json thrall map source indices
        /// </summary>
        internal const string JNThrallMapSourceIndices = "s";

        /// <summary>
        /// Json VI data items
        /// </summary>
        internal const string JNVIDataItems = "I";

        /// <summary>
        /// Json diagram
        /// </summary>
        internal const string JNDiagram = "D";

        /// <summary>
        /// Json wire
        /// </summary>
        internal const string JNWire = "w";

        /// <summary>
        /// Json constant value id
        /// </summary>
        internal const string JNConstantValueId = "v";

        /// <summary>
        /// Json primitive id
        /// </summary>
        internal const string JNPrimitiveId = "p";

        /// <summary>
        /// Json comment
        /// </summary>
        internal const string JNComment = "c";

        /// <summary>
        /// Json tunnel direction
        /// </summary>
        internal const string JNTunnelDirection = "d";

        /// <summary>
        /// Json tunnel mode
        /// </summary>
        internal const string JNTunnelMode = "m";

        /// <summary>
        /// Json tunnel conditional
        /// </summary>
        internal const string JNTunnelConditional = "?";

        /// <summary>
        /// Json tunnel outer terminals
        /// </summary>
        internal const string JNTunnelOuter = "o";

        /// <summary>
        /// Json tunnel inner terminals
        /// </summary>
        internal const string JNTunnelInner = "i";

        /// <summary>
        /// Json data item name
        /// </summary>
        internal const string JNDataItemName = "n";

        /// <summary>
        /// Json data item type
        /// </summary>
        internal const string JNDataItemType = "T";

        /// <summary>
        /// Json data item id
        /// </summary>
        internal const string JNDataItemId = "I";

        /// <summary>
        /// Json data item CPTM configuration
        /// </summary>
        internal const string JNDataItemConnectorPaneConfiguration = "c";

        /// <summary>
        /// Json data item CPTM index
        /// </summary>
        internal const string JNDataItemConnectorPaneIndex = "i";

        /// <summary>
        /// Json data item CPTM passing rule
        /// </summary>
        internal const string JNDataItemConnectorPanePassingRule = "p";

        /// <summary>
        /// Json data item buffer size
        /// </summary>
        internal const string JNDataItemBufferSize = "b";

        /// <summary>
        /// Json data item default value id
        /// </summary>
        internal const string JNDataItemDefaultValueId = "v";

        /// <summary>
        /// Json data item is latched?
        /// </summary>
        internal const string JNDataItemIsLatched = "l";

        /// <summary>
        /// Json case range
        /// </summary>
        internal const string JNCaseRange = "r";

        /// <summary>
        /// Json case default index
        /// </summary>
        internal const string JNCaseDefaultIndex = "d";

        /// <summary>
        /// Json disable active frame index
        /// </summary>
        internal const string JNDisableActiveFrameIndex = "a";

        /// <summary>
        /// Json frame code procedure
        /// </summary>
        internal const string JNFrameCodeProcedure = "cp";

        /// <summary>
        /// Json method call terminals
        /// </summary>
        internal const string JNMethodCallTerminals = "P";

        /// <summary>
        /// Json method call fixed terminals
        /// </summary>
        internal const string JNMethodCallFixedTerminals = "F";

        /// <summary>
        /// Json method call terminal direction
        /// </summary>
        internal const string JNMethodCallTerminalDirection = "d";

        /// <summary>
        /// Json subVI terminal connector pane index
        /// </summary>
        internal const string JNSubVITerminalConnectorPaneIndex = "i";

        /// <summary>
        /// Json is this VI reference?
        /// </summary>
        public const string JNIsThisVIReference = "isThisVIRef";

        /// <summary>
        /// Json concatenate array
        /// </summary>
        public const string JNConcatenateArray = "c";

        /// <summary>
        /// Json left shift register
        /// </summary>
        internal const string JNLeftShiftRegister = "l";

        /// <summary>
        /// Json right shift register
        /// </summary>
        internal const string JNRightShiftRegister = "r";

        /// <summary>
        /// JSON Data value reference read poser
        /// </summary>
        internal const string JNDataValueReferenceReadPoser = "readposr";

        /// <summary>
        /// JSON Data value reference write poser
        /// </summary>
        internal const string JNDataValueReferenceWritePoser = "writeposr";

        /// <summary>
        /// JSON Array index replace read poser
        /// </summary>
        internal const string JNArrayIndexReplaceReadPoser = "arrindreadposr";

        /// <summary>
        /// JSON Array index replace write poser
        /// </summary>
        internal const string JNArrayIndexReplaceWritePoser = "arrindwriteposr";

        /// <summary>
        /// JSON Array index replace num chunks
        /// </summary>
        internal const string JNArrayIndexReplaceNumChunks = "chunks";

        /// <summary>
        /// JSON Unbundle bundle read poser
        /// </summary>
        internal const string JNUnbundleBundleReadPoser = "unbundlereadposr";

        /// <summary>
        /// JSON Unbundle bundle write poser
        /// </summary>
        internal const string JNUnbundleBundleWritePoser = "unbundlewriteposr";

        /// <summary>
        /// Json loop condition
        /// </summary>
        internal const string JNLoopCondition = "c";

        /// <summary>
        /// Json case structure ignore upper/lower case
        /// </summary>
        internal const string JNCaseStructureIgnore = "i";

        /// <summary>
        /// Json compare aggregates
        /// </summary>
        internal const string JNCompareAggregates = "c";

        /// <summary>
        /// Json regular expression
        /// </summary>
        internal const string JNRegularExpression = "regex";

        /// <summary>
        /// Json include high
        /// </summary>
        internal const string JNIncludeHigh = "ih";

        /// <summary>
        /// Json include low
        /// </summary>
        internal const string JNIncludeLow = "il";

        /// <summary>
        /// Json sign extension mode
        /// </summary>
        internal const string JNSignExtensionMode = "se";

        /// <summary>
        /// Json in-placeness
        /// </summary>
        internal const string JNInplaceness = "inplace";
        
        /// <summary>
        /// Json trace error out occurred
        /// </summary>
        internal const string JNTraceErrorOutOccurred = "tra";

        /// <summary>
        /// Json library path
        /// </summary>
        internal const string JNLibraryPath = "l";

        /// <summary>
        /// Json calling convention
        /// </summary>
        internal const string JNCallingConvention = "c";

        /// <summary>
        /// Json error checking level
        /// </summary>
        internal const string JNErrorCheckingLevel = "e";

        /// <summary>
        /// Json string encoding
        /// </summary>
        internal const string JNStringEncoding = "strenc";

        /// <summary>
        /// Json use non-UI thread?
        /// </summary>
        internal const string JNUseNonUIThread = "nui";

        /// <summary>
        /// Json reserve callback
        /// </summary>
        internal const string JNReserveCallback = "rc";

        /// <summary>
        /// Json unreserve callback
        /// </summary>
        internal const string JNUnreserveCallback = "uc";

        /// <summary>
        /// Json abort callback
        /// </summary>
        internal const string JNAbortCallback = "ac";

        /// <summary>
        /// Json parameter type
        /// </summary>
        internal const string JNParameterType = "pT";

        /// <summary>
        /// Json input terminal id
        /// </summary>
        internal const string JNInputTerminalId = "iI";

        /// <summary>
        /// Json output terminal id
        /// </summary>
        internal const string JNOutputTerminalId = "oI";

        /// <summary>
        /// Json input terminal source id
        /// </summary>
        internal const string JNInputTerminalSourceId = "iS";

        /// <summary>
        /// Json output terminal source id
        /// </summary>
        internal const string JNOutputTerminalSourceId = "oS";

        /// <summary>
        /// Json unique id
        /// </summary>
        internal const string JNUniqueId = "U";

        /// <summary>
        /// Json downstream nodes
        /// </summary>
        internal const string JNDownstreamNodes = "O";

        /// <summary>
        /// Json word length reduction mode overflow
        /// </summary>
        internal const string JNWlrModeOverflow = "w";

        /// <summary>
        /// Json word length reduction mode quantization
        /// </summary>
        internal const string JNWlrModeQuantization = "W";

        /// <summary>
        /// Json property items
        /// </summary>
        internal const string JNPropertyItems = "p";

        /// <summary>
        /// Json attributes
        /// </summary>
        internal const string JNAttributes = "a";

        /// <summary>
        /// Json waveform t0
        /// </summary>
        internal const string JNWaveformT0 = "t0";

        /// <summary>
        /// Json waveform dt
        /// </summary>
        internal const string JNWaveformDt = "dt";

        /// <summary>
        /// Json waveform Y
        /// </summary>
        internal const string JNWaveformY = "Y";

        /// <summary>
        /// Json feedback input
        /// </summary>
        internal const string JNFeedbackInput = "fi";

        /// <summary>
        /// Json feedback output
        /// </summary>
        internal const string JNFeedbackOutput = "fo";

        /// <summary>
        /// Json feedback init
        /// </summary>
        internal const string JNFeedbackInit = "ft";

        /// <summary>
        /// Json feedback has enable
        /// </summary>
        internal const string JNFeedbackHasEnable = "e";

        /// <summary>
        /// Json feedback init mode
        /// </summary>
        internal const string JNFeedbackInitMode = "n";

        /// <summary>
        /// Json feedback delay
        /// </summary>
        internal const string JNFeedbackDelay = "d";

        /// <summary>
        /// Json feedback index
        /// </summary>
        internal const string JNFeedbackIndex = "x";

        /// <summary>
        /// Json CPD inverted inputs
        /// </summary>
        internal const string JNCpdInvertedInputs = "ci";

        /// <summary>
        /// Json CPD inverted output
        /// </summary>
        internal const string JNCpdInvertedOutput = "co";

        /// <summary>
        /// Json is for diagram?
        /// </summary>
        internal const string JNIsForDiagram = "ifd";

        /// <summary>
        /// Json has non-standard diagram accessor
        /// </summary>
        internal const string JNHasNonStandardDiagramAccessor = "nsda";

        /// <summary>
        /// Json call lib constant
        /// </summary>
        internal const string JNCallLibConstant = "callLibConst";

        /// <summary>
        /// Json call lib minimum size
        /// </summary>
        internal const string JNCallLibMinimumSize = "callLibMinSize";
        
        /// <summary>
        /// Json parameter name
        /// </summary>
        internal const string JNParameterName = "pN";

        /// <summary>
        /// Json invoke node refnum type
        /// </summary>
        internal const string JNInvokeNodeRefnumType = "invkNdRfnm";
        
        /// <summary>
        /// Json property item name
        /// </summary>
        internal const string JNPropertyItemName = "pN";

        /// <summary>
        /// Json property item data type
        /// </summary>
        internal const string JNPropertyItemDataType = "pT";

        /// <summary>
        /// Json property item direction
        /// </summary>
        internal const string JNPropertyItemDirection = "pD";

        /// <summary>
        /// Json property node name
        /// </summary>
        internal const string JNPropertyNodeName = "prpNdNm";

        /// <summary>
        /// Json matrix
        /// </summary>
        public const string JNMatrix = "mtrx";

        /// <summary>
        /// Json matrix Diagonal
        /// </summary>
        public const string JNMatrixDiagonal = "diag";

        /// <summary>
        /// Json matrix elements
        /// </summary>
        public const string JNMatrixElements = "ele";

        /// <summary>
        /// Json column
        /// </summary>
        public const string JNColumn = "col";

        /// <summary>
        /// Json row
        /// </summary>
        public const string JNRow = "row";

        /// <summary>
        /// Json assembly information
        /// </summary>
        internal const string JNAssemblyInformation = "asmblyInfo";

        /// <summary>
        /// Json assembly full name
        /// </summary>
        internal const string JNAssemblyFullName = "fullName";

        /// <summary>
        /// Json assembly path
        /// </summary>
        internal const string JNAssemblyPath = "path";
        #endregion

        #region JSON TYPES

        /// <summary>
        /// Json type VI
        /// </summary>
        internal const string JTVI = "vi";

        /// <summary>
        /// Json type diagram
        /// </summary>
        internal const string JTDiagram = "diagram";

        /// <summary>
        /// Json type constant
        /// </summary>
        internal const string JTConstant = "constant";

        /// <summary>
        /// Json type primitive
        /// </summary>
        internal const string JTPrimitive = "primitive";

        /// <summary>
        /// Json type data
        /// </summary>
        internal const string JTData = "data";

        /// <summary>
        /// Json type while loop
        /// </summary>
        internal const string JTWhileLoop = "while";

        /// <summary>
        /// Json type tunnel
        /// </summary>
        internal const string JTTunnel = "tnl";

        /// <summary>
        /// Json type loop condition
        /// </summary>
        internal const string JTLoopCondition = "cond";

        /// <summary>
        /// Json type loop max
        /// </summary>
        internal const string JTLoopMax = "max";

        /// <summary>
        /// Json type loop index
        /// </summary>
        internal const string JTLoopIndex = "idx";

        /// <summary>
        /// Json type shift registry
        /// </summary>
        internal const string JTShiftRegister = "shft";

        /// <summary>
        /// Json type frame
        /// </summary>
        internal const string JTFrame = "frame";
        
        /// <summary>
        /// Json type front panel item refnum constant
        /// </summary>
        public const string JTFrontPanelItemRefnumConstant = "fpRefConst";

        /// <summary>
        /// Json type for loop
        /// </summary>
        internal const string JTForLoop = "for";

        /// <summary>
        /// Json type case structure
        /// </summary>
        internal const string JTCaseStructure = "case";

        /// <summary>
        /// Json type case selector
        /// </summary>
        internal const string JTCaseSelector = "sel";

        /// <summary>
        /// Json type timed loop
        /// </summary>
        internal const string JTTimedLoop = "tl";

        /// <summary>
        /// Json type timed loop alarm
        /// </summary>
        internal const string JTTimedLoopAlarm = "alarm";

        /// <summary>
        /// Json type timed loop default source name
        /// </summary>
        internal const string JTTimedLoopDefaultSourceName = "defSrc";

        /// <summary>
        /// Json type timed loop default source type
        /// </summary>
        internal const string JTTimedLoopDefaultSourceType = "defSrcType";

        /// <summary>
        /// Json type timed loop source wired
        /// </summary>
        internal const string JTTimedLoopSourceWired = "srcWrd";

        /// <summary>
        /// Json type timed loop name wired
        /// </summary>
        internal const string JTTimedLoopStructureNameWired = "nameWrd";

        /// <summary>
        /// Json type timed loop structure type
        /// </summary>
        internal const string JTTimedLoopTimedStructureType = "type";

        /// <summary>
        /// Json type timed loop ear
        /// </summary>
        internal const string JTTimedLoopEar = "ear";

        /// <summary>
        /// Json type disable structure
        /// </summary>
        internal const string JTDisableStructure = "disable";

        /// <summary>
        /// Json type call by reference node
        /// </summary>
        internal const string JTCallByReferenceNode = "callByRef";

        /// <summary>
        /// Json call style
        /// </summary>
        internal const string JNCallByReferenceCallStyle = "callByRefStyle";

        /// <summary>
        /// Json wait node timeout
        /// </summary>
        internal const string JNCallByReferenceWaitNodeTimeoutInMilliseconds = "callByRefWaitNodeTimeout";

        /// <summary>
        /// JSON Type Specification for Invoke nodes of decorated VIs.
        /// </summary>
        internal const string JNCallByReferenceLoadType = "callByRefLoadType";

        /// <summary>
        /// Json type static vi reference node
        /// </summary>
        internal const string JTStaticVIReference = "staticVIRef";

        /// <summary>
        /// Json whether tye Static VI Reference is strictly Typed
        /// </summary>
        internal const string JTStrictlyTyped = "strictVIRef";

        /// <summary>
        /// Json type path storing the Runtime VI reference
        /// </summary>
        internal const string JNStaticVIFileName = "staticVIRefFileName";

        /// <summary>
        /// Json in place element structure
        /// </summary>
        internal const string JTInPlaceElementStructure = "inplelem";

        /// <summary>
        /// Json data value reference read/write poser
        /// </summary>
        internal const string JTDataValueReferenceReadWritePoser = "inplposr";

        /// <summary>
        /// Json array index replace read/write poser
        /// </summary>
        internal const string JTArrayIndexReplaceReadWritePoser = "arrindposr";

        /// <summary>
        /// Json Unbundle Bundle Read/Write Poser
        /// </summary>
        internal const string JTUnbundleBundleReadWritePoser = "unbundleposr";

        /// <summary>
        /// Json subvi node
        /// </summary>
        internal const string JTSubVI = "subvi";

        /// <summary>
        /// Json initialize array
        /// </summary>
        internal const string JTInitializeArray = "iniAry";

        /// <summary>
        /// Json array index
        /// </summary>
        public const string JTArrayIndex = "idxAry";

        /// <summary>
        /// Json build array
        /// </summary>
        public const string JTBuildArray = "bldAry";

        /// <summary>
        /// Json delete from array
        /// </summary>
        internal const string JTDeleteFromArray = "delAry";

        /// <summary>
        /// Json insert into array
        /// </summary>
        internal const string JTInsertIntoArray = "insAry";

        /// <summary>
        /// Json array subset
        /// </summary>
        internal const string JTArraySubset = "subAry";

        /// <summary>
        /// Json decimate array
        /// </summary>
        internal const string JTDecimateArray = "decAry";

        /// <summary>
        /// Json interleave array
        /// </summary>
        internal const string JTInterleaveArray = "intAry";

        /// <summary>
        ///  Json reshape array
        /// </summary>
        internal const string JTReshapeArray = "resAry";

        /// <summary>
        /// Json replace array subset
        /// </summary>
        public const string JTReplaceArraySubset = "repAry";

        /// <summary>
        /// Json coerce
        /// </summary>
        internal const string JTCoercion = "coerce";

        /// <summary>
        /// Json concatenate
        /// </summary>
        internal const string JTConcatenate = "concat";

        /// <summary>
        /// Json format into string
        /// </summary>
        internal const string JTFormatIntoString = "fmt";

        /// <summary>
        /// Json scan from string
        /// </summary>
        internal const string JTScanFromString = "scan";

        /// <summary>
        /// Json call library
        /// </summary>
        internal const string JTCallLibrary = "callLib";

        /// <summary>
        /// Json feedback
        /// </summary>
        internal const string JTFeedback = "feedback";

        /// <summary>
        /// Json build cluster
        /// </summary>
        internal const string JTBuildCluster = "bldClu";

        /// <summary>
        /// Json node get property
        /// </summary>
        internal const string JTGetProperty = "get";

        /// <summary>
        /// Json node set property
        /// </summary>
        internal const string JTSetProperty = "set";

        /// <summary>
        /// Json node compound artihmetic
        /// </summary>
        internal const string JTCompoundArithmetic = "cpdArith";

        /// <summary>
        /// Json merge errors
        /// </summary>
        internal const string JTMergeErrors = "mrgErr";

        /// <summary>
        /// Json build cluster array
        /// </summary>
        internal const string JTBuildClusterArray = "bldCluAry";

        /// <summary>
        /// Json build index and bundle cluster array
        /// </summary>
        internal const string JTBuildIndexAndBundleClusterArray = "bldIdxBdlCluAry";

        /// <summary>
        /// Json debug point
        /// </summary>
        internal const string JTDebugPoint = "dbgPt";

        /// <summary>
        /// Json automatic error handler
        /// </summary>
        internal const string JTAutomaticErrorHandler = "autoErrHdl";

        /// <summary>
        /// Json get runtime TMI
        /// </summary>
        internal const string JTGetRuntimeTMI = "getTMI";

        /// <summary>
        /// Json register events
        /// </summary>
        internal const string JTRegisterForEvents = "regEvent";

        /// <summary>
        /// Json event structure (run-time name)
        /// </summary>
        internal const string JTEventStructure = "event";

        /// <summary>
        /// Json left dynamic event registration
        /// </summary>
        internal const string JTLeftDynamicRegistration = "ldyn";

        /// <summary>
        /// Json right dynamic event registration
        /// </summary>
        internal const string JTRightDynamicRegistration = "rdyn";

        /// <summary>
        /// Json event data border node
        /// </summary>
        internal const string JTEventDataNode = "EDN";

        /// <summary>
        /// Json event filter border node
        /// </summary>
        internal const string JTEventFilterNode = "EFN";

        /// <summary>
        /// Json event timeout node
        /// </summary>
        internal const string JTEventTimeoutNode = "TO";

        /// <summary>
        /// Json invoke node
        /// </summary>
        internal const string JTInvokeNode = "invokeN";

        /// <summary>
        /// Json refnum property
        /// </summary>
        internal const string JTRefnumProperty = "refnumProperty";

        /// <summary>
        /// Json register event call back node
        /// </summary>
        internal const string JTRegisterEventCallBackNode = "regEventCbN";

        /// <summary>
        /// Json register event callback node
        /// </summary>
        public const string JTRegisterEventCallbackNodeNumberOfChunks = "NumChnks";

        /// <summary>
        /// Json register event callback node
        /// </summary>
        public const string JTRegisterEventCallbackNodeChunkData = "ChnkDt";

        /// <summary>
        /// Json register event callback node
        /// </summary>
        public const string JTRegisterEventCallbackNodeEventName = "evntNm";

        /// <summary>
        /// Json register event callback node
        /// </summary>
        public const string JTRegisterEventCallbackNodeEventCode = "evntCd";

        /// <summary>
        /// Json register event callback node
        /// </summary>
        public const string JTRegisterEventCallbackNodeLockPanel = "lckPanl";

        /// <summary>
        /// Json register event callback refnum type
        /// </summary>
        public const string JTRegisterEventCallbackRefnumType = "evntRfnm";
        #endregion

        #region JSON OBJECTS

        /// <summary>
        /// Json object start
        /// </summary>
        internal const string ObjectStart = "{";

        /// <summary>
        /// Json object end
        /// </summary>
        internal const string ObjectEnd = "}";
        #endregion

        /// <summary>
        /// Null unless the VI carries the override token, in which case every override step is
        /// skipped. PrepareToSerialize resets it for each VI.
        /// </summary>
        private SparseAttributeToken<OverrideAttributes> _attributeTokenOverrides;

        #region Public constructor / destructor

        /// <summary>
        /// Constructor that doesn't support serializing type descriptors (use the other constructor in case that is needed)
        /// </summary>
        /// <param name="targetName">our SeDifOut name</param>
        public JSONSerializer(QualifiedName targetName) : this(JsonTypeSerialization.Default, targetName)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="typeSerializer">Used to serialize type descriptors into JSON</param>
        /// <param name="targetName">our SeDifOut name</param>
        public JSONSerializer(IJsonTypeSerialization typeSerializer, QualifiedName targetName)
        {
            Verifier.VerifyArgumentIsNotNull(typeSerializer, nameof(typeSerializer));
            TypeSerializer = typeSerializer;
            VIOutput = new Utf8StringBuilder();
            WiresOutput = new Utf8StringBuilder();
            // With these defaults no debug comments are emitted and any comment is written as a
            // JSON "c" pair, so the output stays plain JSON.
            Debug = false;
            Strict = true;
            _marshaler = new NativeMarshal(NativeCompilerLibrary.Instance, typeSerializer, NativeCompilerLibrary.Instance.CompileLVContext);
            _targetName = targetName;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="JSONSerializer"/> class.
        /// </summary>
        ~JSONSerializer()
        {
            Dispose(false);
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// The serializer for type descriptors (optional, can be null
        /// </summary>
        internal IJsonTypeSerialization TypeSerializer { get; private set; }

        /// <summary>
        /// The type info object (optional, can be null)
        /// </summary>
        private IJsonSourceBasedTypeInfo TypeInfo { get; set; }

        /// <summary>
        /// Serialize the value out to the buffer
        /// </summary>
        /// <param name="id">Id of the initializer</param>
        /// <param name="buffer">Buffer to write value into</param>
        /// <param name="tdr">TDR pointer</param>
        public void MarshalValue(int id, IntPtr buffer, TdrPointer tdr)
        {
            // id must be a v value from the most recent SerializeAsync. The list is indexed
            // directly, so an id out of range throws.
            _marshaler.Write(buffer, tdr, _valuesToMarshal[id]);
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Goes over the vi and prepares things that are needed for the serialization.
        /// This happens before and outside of serialization, since a VI can be serialized more than once,
        /// and then we shouldn't reserve ids twice.
        /// </summary>
        /// <param name="virtualInstrument">The VI to parse</param>
        internal void PrepareToSerialize(DfirRoot virtualInstrument)
        {
            // Reset for each VI so that ids and override tokens from an earlier VI never carry
            // into this one.
            _attributeTokenOverrides = null;
            _uniqueIdFromDataItem = new Dictionary<DataItem, int>();
            if (virtualInstrument.HasNamedBaseAttributeToken(OverrideAttributes.DefaultTokenName))
            {
                _attributeTokenOverrides = virtualInstrument.GetNamedSparseAttributeToken<OverrideAttributes>(OverrideAttributes.DefaultTokenName);
            }
        }

        /// <summary>
        /// Serializes the given <paramref name="virtualInstrument"/>
        /// </summary>
        /// <param name="virtualInstrument">DfirRoot to serialize.</param>
        /// <param name="cptmMapping">ConnectorPaneMapping to use for the serialization.</param>
        /// <param name="sourceBasedTypeInfo">Type info</param>
        public async Task SerializeAsync(DfirRoot virtualInstrument, IConnectorPaneInfoMapping cptmMapping, IJsonSourceBasedTypeInfo sourceBasedTypeInfo)
        {
            // PrepareToSerialize runs first so that the data item ids and the override token
            // belong to this VI. Marshaled values and both output buffers from any earlier call
            // are discarded here, which invalidates their ids and the earlier JsonString contents.
            PrepareToSerialize(virtualInstrument);
            _valuesToMarshal.Clear();
            VIOutput.Clear();
            WiresOutput.Clear();
            CptmMapping = cptmMapping;
            TypeInfo = sourceBasedTypeInfo;
            await virtualInstrument.AcceptVisitorAsync(this);
        }

        /// <summary>
        /// Access the serialized json info (it should only be read, not modified)
        /// </summary>
        public Utf8StringBuilder JsonString
        {
            // This is the live buffer, not a copy. The next SerializeAsync clears it, and after
            // Dispose it is null.
            get { return VIOutput; }
        }

        /// <summary>
        /// Serializes a type to a json-like string
        /// The result will then be wrapped by result[]
        /// </summary>
        /// <param name="type">The type</param>
        /// <returns>The json-like serialization</returns>
        public string SerializeNITypeAndWrapInJsonArray(NIType type)
        {
            return MakeArray(TypeSerializer.BasicTypeFromNIType(type, TypeInfo));
        }

        /// <summary>
        /// Serializes an NI type by no context (meaning no lookups on other types or anything else will be done,
        /// so the type lies only in what the given serializer can do with it).
        /// Note that this in particular means soruce-specific things like pragmas will not be serialized!
        /// Thus, It is intended to be used only by destators and other internal serialization helpers
        /// (this is not public API)
        /// </summary>
        /// <param name="type">The NI type to serialize.</param>
        /// <param name="serializer">The serializer.</param>
        /// <returns>The serialized type</returns>
        public static string SerializeNIType(NIType type, IJsonTypeSerialization serializer)
        {
            // A null serializer falls back to the default one. Lookups always use the runtime type
            // info, not this instance's TypeInfo.
            return (serializer == null ? JsonTypeSerialization.Default : serializer).BasicTypeFromNIType(type, NativeDataType.RuntimeTypeInfo);
        }

        /// <summary>
        /// Quotes and escapes a json string
        /// </summary>
        /// <param name="input">
        /// The input string
        /// </param>
        /// <returns>
        /// The quoted and escaped string
        /// </returns>
        internal static string QuoteAndEscape(string input)
        {
            return JsonSerializationHelper.EscapeStringLiteral(input, true);
        }

        /// <summary>
        /// Makes an array out of a string (just adds brackets)
        /// </summary>
        /// <param name="input">The input string</param>
        /// <returns>The repackaged as an array string</returns>
        internal static string MakeArray(string input)
        {
            // The input is not escaped; it must already be comma-separated JSON values.
            return "[" + input + "]";
        }

        /// <summary>
        /// Appends a comment at the end of the builder
        /// </summary>
        /// <param name="comment">The comment</param>
        /// <param name="appendCommaIfNeeded">true - append ','</param>
        /// <returns>The paramter builder</returns>
        internal Utf8StringBuilder AppendComment(string comment, bool appendCommaIfNeeded)
        {
            // In Strict mode the comment is a "c" pair, optionally followed by a comma. Otherwise
            // it is a "#" line, which is not valid JSON, and no comma is written.
            if (Strict)
            {
                AppendPair(JNComment, comment.Quote());
                if (appendCommaIfNeeded)
                {
                    VIOutput.Append(",");
                }
            }
            else
            {
                VIOutput.Append("#" + comment + "\n");
            }

            return VIOutput;
        }

        /// <summary>
        /// Adds a Json pair to the stringbuilder
        /// </summary>
        /// <param name="s">The key</param>
        /// <param name="v">The value</param>
        /// <returns>The string builder</returns>
        internal Utf8StringBuilder AppendPair(string s, int v)
        {
            return VIOutput.Append(s.Quote()).Append(":").Append(v);
        }

        /// <summary>
        /// Adds a Json pair to the stringbuilder
        /// </summary>
        /// <param name="s">The key</param>
        /// <param name="v">The value</param>
        /// <returns>The string builder</returns>
        internal Utf8StringBuilder AppendPair(string s, uint v)
        {
            return VIOutput.Append(s.Quote()).Append(":").Append(v);
        }

        /// <summary>
        /// Adds a Json pair to the stringbuilder
        /// </summary>
        /// <param name="s">The key</param>
        /// <param name="v">The value</param>
        /// <returns>The string builder</returns>
        internal Utf8StringBuilder AppendPair(string s, string v)
        {
            // The value is inserted as is, so callers must pass JSON that is already quoted and
            // escaped, for example through QuoteAndEscape or Quote.
            return VIOutput.Append(s.Quote()).Append(":").Append(v);
        }

        /// <summary>
        /// Adds a Json pair to the stringbuilder (boolean)
        /// </summary>
        /// <param name="s">The key</param>
        /// <param name="v">The value</param>
        /// <returns>The string builder</returns>
        internal Utf8StringBuilder AppendPair(string s, bool v)
        {
            return VIOutput.Append(s.Quote()).Append(":").Append(v ? "true" : "false");
        }

        /// <summary>
        /// Adds a Json pair to the stringbuilder (Loop Condition)
        /// </summary>
        /// <param name="s">The key</param>
        /// <param name="v">The value</param>
        /// <returns>The string builder</returns>
        internal Utf8StringBuilder AppendPair(string s, LoopConditionType v)
        {
            return VIOutput.Append(s.Quote()).Append(":").Append((int)v);
        }

        /// <summary>
        /// Appends the node type and source id for the given node
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="t">The type string</param>
        /// <returns>The string builder used</returns>
        internal Utf8StringBuilder AppendNodeTypeAndSourceId(Node node, string t)
        {
            // hb appears only for nodes with a hard breakpoint. The builder is left right after
            // the S pair, with no comma.
            AppendNodeType(t).Append(",");
            if (node.HardBreakpoint)
            {
                AppendPair(JNHardBreakpoint, true).Append(",");
            }

            return AppendNodeSourceId(node);
        }

        /// <summary>
        /// Appends the node type.
        /// </summary>
        /// <param name="t">The node type</param>
        /// <returns>The string builder used</returns>
        internal Utf8StringBuilder AppendNodeType(string t)
        {
            return AppendPair(JNType, t.Quote());
        }

        /// <summary>
        /// Appends the S pair with no comma after it. For MethodCall nodes with a non-empty id, the
        /// value is made unique by adding a suffix. If "x" was already written, the next call
        /// writes "x#1" and the one after writes "x#2". Other nodes, and method calls with an empty
        /// id, are written unchanged even when their ids repeat.
        /// </summary>
        internal Utf8StringBuilder AppendNodeSourceId(Node node)
        {
            var sourceId = node.SourceModelIdentifierString;

            // method calls use a source identifier
            if (node is MethodCall && !string.IsNullOrEmpty(sourceId))
            {
                var finalSourceId = sourceId;
                var index = 1;
                // Suffixes are always built from the original id, so the tries run "x#1", "x#2"
                // and so on, never "x#1#1". The set of used ids is kept for the life of this
                // instance, across SerializeAsync calls.
                while (_methodCallJsonIds.Contains(sourceId))
                {
                    // ids must be unique
                    sourceId = finalSourceId + "#" + index;
                    index ++;
                }

                _methodCallJsonIds.Add(sourceId);
            }

            return AppendPair(JNSourceIdentifier, JsonSerializationHelper.MakeStringLiteral(sourceId));
        }

        /// <summary>
        /// Appends the information about downstream nodes
        /// This ensures that the deserializer is not forced to rely on wires to
        /// determine dataflow, which is crucial since some compilers generate nodes without wires.
        /// </summary>
        /// <param name="node">The node to append downstream nodes for.</param>
        /// <returns>The string builder used</returns>
        internal Utf8StringBuilder AppendDownstreamNodes(Node node)
        {
            // There are three outcomes. A node with no ordering edges writes nothing. A node with
            // only upstream edges writes ",U" so other nodes can list it. A node with downstream
            // edges also writes ",O":[...] holding their unique ids. This method supplies the
            // leading comma itself, so callers end the previous pair without one.
            if (!node.OrderDownstreamNodes.Any() && !node.OrderUpstreamNodes.Any())
            {
                return VIOutput;
            }

            VIOutput.Append(",");

            // write out this node's unique ID
            AppendPair(JNUniqueId, node.UniqueId);

            if (!node.OrderDownstreamNodes.Any())
            {
                return VIOutput;
            }

            VIOutput.Append(",")
                    .Append(JNDownstreamNodes.Quote())
                    .Append(":");

            // This is a JSON array of IDs
            VIOutput.Append("[");
            bool needComma = false;
            foreach (var downstreamNode in node.OrderDownstreamNodes)
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }
                needComma = true;
                VIOutput.Append(downstreamNode.UniqueId);
            }
            VIOutput.Append("]");
            return VIOutput;
        }

        /// <summary>
        /// Appends a simple node (no extra specific attributes)
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="t">The node type to use</param>
        /// <returns>The parameter build</returns>
        internal Utf8StringBuilder AppendSimpleNode(Node node, string t)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(node, t).Append(",");
            AppendTerminals(node);
            AppendDownstreamNodes(node);
            return VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Appends a terminal
        /// </summary>
        /// <param name="terminal">The terminal</param>
        private void AppendTerminal(Terminal terminal)
        {
            AppendTerminal(terminal, false);
        }

        /// <summary>
        /// Appends the terminal information (Ex: unique id, source id, type)
        /// </summary>
        /// <param name="terminal">The terminal</param>
        private void AppendTerminalInfo(Terminal terminal)
        {
            AppendTerminalInfo(terminal, _noTypeTransformation);
        }

        /// <summary>
        /// Appends the terminal information (Ex: unique id, source id, type)
        /// with a transformation presented for the type
        /// </summary>
        /// <param name="terminal">The terminal</param>
        /// <param name="typeTransformFunction">Type transformation function</param>
        private void AppendTerminalInfo(Terminal terminal, Func<NIType, NIType> typeTransformFunction)
        {
            // The transform changes only the type that is written; the terminal's DataType is left
            // unchanged.
            AppendPair(JNTerminalId, terminal.UniqueId);
            VIOutput.Append(",");
            AppendPair(JNSourceIdentifier, JsonSerializationHelper.MakeStringLiteral(terminal.SourceModelIdentifierString));
            VIOutput.Append(",");
            AppendPair(JNTerminalType, TypeSerializer.BasicTypeFromNIType(typeTransformFunction(terminal.DataType), TypeInfo));
        }

        /// <summary>
        /// Appends a terminal (with optional name)
        /// </summary>
        /// <param name="terminal">The terminal</param>
        /// <param name="appendName">Add name?</param>
        private void AppendTerminal(Terminal terminal, bool appendName)
        {
            AppendTerminal(terminal, appendName, _noTypeTransformation);
        }

        /// <summary>
        /// Appends a terminal (with optional name)
        /// with a transformation presented for the terminal type
        /// </summary>
        /// <param name="terminal">The terminal</param>
        /// <param name="appendName">Add name?</param>
        /// <param name="typeTransformFunction">Type transformation function</param>
        private void AppendTerminal(Terminal terminal, bool appendName, Func<NIType, NIType> typeTransformFunction)
        {
            VIOutput.Append(ObjectStart);
            AppendTerminalInfo(terminal, typeTransformFunction);

            if (appendName)
            {
                VIOutput.Append(",");

                AppendPair(JNTerminalName, terminal.Name.Quote());
            }

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Appends a filtered list of terminals (ordered by Index)
        /// </summary>
        /// <param name="type">The type to use as the name of the terminal group</param>
        /// <param name="terminals">The terminals to add</param>
        /// <returns>The string builder</returns>
        private Utf8StringBuilder AppendTerminals(string type, IEnumerable<Terminal> terminals)
        {
            return AppendTerminals(type, terminals, false);
        }

        /// <summary>
        /// Appends a filtered list of terminals (ordered by Index)
        /// </summary>
        /// <param name="type">The type to use as the name of the terminal group</param>
        /// <param name="terminals">The terminals to add</param>
        /// <param name="appendNames">Add names for terminals?</param>
        /// <returns>The string builder</returns>
        private Utf8StringBuilder AppendTerminals(string type, IEnumerable<Terminal> terminals, bool appendNames)
        {
            return AppendTerminals(type, terminals, appendNames, _noTypeTransformation);
        }

        /// <summary>
        /// Appends a filtered list of terminals (ordered by Index)
        /// with a transformation presented for the terminal type
        /// </summary>
        /// <param name="type">The type to use as the name of the terminal group</param>
        /// <param name="terminals">The terminals to add</param>
        /// <param name="appendNames">Add names for terminals?</param>
        /// <param name="typeTransformFunction">Type transformation function</param>
        /// <returns>The string builder</returns>
        private Utf8StringBuilder AppendTerminals(string type, IEnumerable<Terminal> terminals, bool appendNames, Func<NIType, NIType> typeTransformFunction)
        {
            // An empty sequence writes nothing, not even the key.
            if (!terminals.Any())
            {
                return VIOutput;
            }

            VIOutput.Append(type.Quote()).Append(":");
            VIOutput.Append("[");

            bool needComma = false;
            foreach (var terminal in terminals)
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                AppendTerminal(terminal, appendNames, typeTransformFunction);
            }

            VIOutput.Append("]");
            return VIOutput;
        }

        /// <summary>
        /// Appends a node's input and output terminals
        /// </summary>
        /// <param name="node">The node with terminals</param>
        /// <returns>The string builder</returns>
        internal Utf8StringBuilder AppendTerminals(Node node)
        {
            return AppendTerminals(node, false);
        }

        /// <summary>
        /// Appends a node's input and output terminals
        /// </summary>
        /// <param name="node">The node with terminals</param>
        /// <param name="appendNames">Add names for terminals?</param>
        /// <returns>The string builder</returns>
        internal Utf8StringBuilder AppendTerminals(Node node, bool appendNames)
        {
            return AppendTerminals(node, appendNames, _noTypeTransformation);
        }

        /// <summary>
        /// Appends a node's input and output terminals
        /// with a transformation presented for the terminal type
        /// </summary>
        /// <param name="node">The node with terminals</param>
        /// <param name="appendNames">Add names for terminals?</param>
        /// <param name="typeTransformFunction">Type transformation function</param>
        /// <returns>The string builder</returns>
        private Utf8StringBuilder AppendTerminals(Node node, bool appendNames, Func<NIType, NIType> typeTransformFunction)
        {
            return AppendTerminals(node.InputTerminals, node.OutputTerminals, appendNames, typeTransformFunction);
        }

        /// <summary>
        /// Appends a collection of input and output terminals (ordered by Index)
        /// </summary>
        /// <param name="inputs">The input terminals</param>
        /// <param name="outputs">The output terminals</param>
        /// <param name="appendNames">Add names for terminals?</param>
        /// <returns>The string builder</returns>
        internal Utf8StringBuilder AppendTerminals(IEnumerable<Terminal> inputs, IEnumerable<Terminal> outputs, bool appendNames)
        {
            return AppendTerminals(inputs, outputs, appendNames, _noTypeTransformation);
        }

        /// <summary>
        /// Appends a collection of input and output terminals (ordered by Index)
        /// with a transformation presented for the terminal type
        /// </summary>
        /// <param name="inputs">The input terminals</param>
        /// <param name="outputs">The output terminals</param>
        /// <param name="appendNames">Add names for terminals?</param>
        /// <param name="typeTransformFunction">Type transformation function</param>
        /// <returns>The string builder</returns>
        private Utf8StringBuilder AppendTerminals(IEnumerable<Terminal> inputs, IEnumerable<Terminal> outputs, bool appendNames, Func<NIType, NIType> typeTransformFunction)
        {
            // A comma separates i and o only when both are present. With neither present, nothing
            // at all is written.
            AppendTerminals(JNTerminalInput, inputs, appendNames, typeTransformFunction);
            if (inputs.Any() && outputs.Any())
            {
                VIOutput.Append(",");
            }

            return AppendTerminals(JNTerminalOutput, outputs, appendNames, typeTransformFunction);
        }

        /// <summary>
        /// Appends a VI function (ie CIN) node parameter
        /// </summary>
        /// <param name="methodCall">The node</param>
        /// <param name="parameter">The parameter to process</param>
        private void AppendParameter(MethodCall methodCall, NIType parameter)
        {
            // Writes one entry per native call parameter. The first terminal in the parameter's
            // TerminalInfo always goes under jsonInput, and the second always goes under
            // jsonOutput. A missing terminal writes id -1 and an empty quoted source id.
            VIOutput.Append(ObjectStart);

            // default
            string jsonInput = JNInputTerminalId;
            string jsonOutput = JNOutputTerminalId;
            int id = -1;
            int secondTerminalId = -1;
            string jsonInputSource = JNInputTerminalSourceId;
            string jsonOutputSource = JNOutputTerminalSourceId;
            string sourceId = JsonSerializationHelper.Quote(string.Empty);
            string secondTerminalSourceId = JsonSerializationHelper.Quote(string.Empty);

            TerminalInfo parameterInfo = methodCall.GetTerminalInfo(parameter);
            NIType firstTerminalType;
            if (parameterInfo.First != null)
            {
                firstTerminalType = parameterInfo.First.DataType;
                id = parameterInfo.First.UniqueId;
                sourceId = JsonSerializationHelper.MakeStringLiteral(parameterInfo.First.SourceModelIdentifierString);
                // When the first terminal is not an input, the key names swap. For example, an
                // output-first parameter writes the first terminal's id as "oI" and the second
                // one's as "iI".
                if (parameterInfo.First.Direction != Direction.Input) // if not an input, the first terminal is an output
                {
                    jsonInput = JNOutputTerminalId;
                    jsonOutput = JNInputTerminalId;
                    jsonInputSource = JNOutputTerminalSourceId;
                    jsonOutputSource = JNInputTerminalSourceId;
                }

                if (parameterInfo.Second != null)
                {
                    secondTerminalId = parameterInfo.Second.UniqueId;
                    secondTerminalSourceId = JsonSerializationHelper.MakeStringLiteral(parameterInfo.Second.SourceModelIdentifierString);
                }
            }
            else
            {
                // A parameter with no terminal at all writes T as void.
                firstTerminalType = PFTypes.Void;
            }

            AppendPair(JNParameterType, TypeSerializer.BasicTypeFromIParameterInfo(parameter, TypeInfo)).Append(",");
            // Only a parameter has a name; a return type writes an empty name.
            AppendPair(JNParameterName, QuoteAndEscape(parameter.IsParameter() ? parameter.GetName() : string.Empty)).Append(",");
            // For a parameter, constness and minimum size come from its inner data type. A bare
            // type, such as a return type, is used directly.
            NIType baseParameterDataType = parameter.IsParameter() ? parameter.GetDataType() : parameter;
            AppendPair(JNCallLibConstant, baseParameterDataType.IsConstant()).Append(",");
            string minimumSize;
            NativeMethodParameterType.IsMinimumSizeType(baseParameterDataType, out minimumSize);
            AppendPair(JNCallLibMinimumSize, minimumSize.Quote()).Append(",");

            AppendPair(JNTerminalType, TypeSerializer.BasicTypeFromNIType(firstTerminalType, TypeInfo)).Append(",");
            AppendPair(jsonInput, id).Append(",");
            AppendPair(jsonInputSource, sourceId).Append(",");
            AppendPair(jsonOutput, secondTerminalId).Append(",");
            AppendPair(jsonOutputSource, secondTerminalSourceId);

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// ArrayIndex Visitor
        /// </summary>
        /// <param name="arrayIndexNode">The node to visit</param>
        protected override void VisitArrayIndexNode(ArrayIndexNode arrayIndexNode)
        {
            VIOutput.Append(ObjectStart);

            // need to specify that only a simple index is supported
            AppendNodeTypeAndSourceId(arrayIndexNode, JTArrayIndex).Append(",");
            VIOutput.Append(JNAttributes.Quote()).Append(":");
            VIOutput.Append(ObjectStart);
            AppendPair(JNMatrixDiagonal, "false");
            VIOutput.Append(",");
            AppendPair(JNMatrixElements, "false");
            VIOutput.Append(ObjectEnd); // inner object end

            VIOutput.Append(",");

            AppendTerminals(arrayIndexNode);

            AppendDownstreamNodes(arrayIndexNode);

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Array Subset Visitor
        /// </summary>
        /// <param name="arraySubsetNode">The node to visit</param>
        protected override void VisitArraySubsetNode(ArraySubsetNode arraySubsetNode)
        {
            VIOutput.Append(ObjectStart);

            // need to specify that only a simple index is supported
            AppendNodeTypeAndSourceId(arraySubsetNode, JTArraySubset).Append(",");
            VIOutput.Append(JNAttributes.Quote()).Append(":");
            VIOutput.Append(ObjectStart);
            AppendPair(JNMatrix, "false");
            VIOutput.Append(ObjectEnd); // inner object end

            VIOutput.Append(",");

            AppendTerminals(arraySubsetNode);

            AppendDownstreamNodes(arraySubsetNode);

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Automatic error handler visitor
        /// </summary>
        /// <param name="automaticErrorHandlerNode">The node to visit</param>
        protected override void VisitAutomaticErrorHandlerNode(AutomaticErrorHandlerNode automaticErrorHandlerNode)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(automaticErrorHandlerNode, JTAutomaticErrorHandler);
            VIOutput.Append(",");
            AppendPair(JNTraceErrorOutOccurred, automaticErrorHandlerNode.TraceErrorOutOccurred);
            VIOutput.Append(",");
            AppendTerminals(automaticErrorHandlerNode);
            AppendDownstreamNodes(automaticErrorHandlerNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Build Array visitor
        /// </summary>
        /// <param name="buildArrayNode">The node to visit</param>
        protected override void VisitBuildArrayNode(BuildArrayNode buildArrayNode)
        {
            VIOutput.Append(ObjectStart);

            // need to specify the build mode as default is supported only
            AppendNodeTypeAndSourceId(buildArrayNode, JTBuildArray).Append(",");
            VIOutput.Append(JNAttributes.Quote()).Append(":");
            VIOutput.Append(ObjectStart);
            AppendPair(JNRow, "false");
            VIOutput.Append(",");
            AppendPair(JNColumn, "false");
            VIOutput.Append(",");
            var isConcatenateInputs = buildArrayNode.ConcatenateInputsMode == BuildArrayNode.ConcatenateInputsModeResult.True;
            AppendPair(JNConcatenateArray, isConcatenateInputs);
            VIOutput.Append(ObjectEnd); // inner object end
            VIOutput.Append(",");

            // don't include concatenation terminal for now so runtime serializer doesn't misinterpret it
            if (buildArrayNode.InputTerminals.Count == 2 && !buildArrayNode.InputTerminals[1].IsConnected)
            {
                // A terminal is dropped only in one exact shape: two inputs with the second one
                // unwired. With one input, three or more inputs, or both inputs wired, every
                // terminal is written.
                AppendTerminals(buildArrayNode.InputTerminals.Take(1), buildArrayNode.OutputTerminals, false);
            }
            else
            {
                AppendTerminals(buildArrayNode);
            }

            AppendDownstreamNodes(buildArrayNode);

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Build Cluster visitor
        /// </summary>
        /// <param name="buildClusterNode">The node to visit</param>
        protected override void VisitBuildClusterNode(BuildClusterNode buildClusterNode)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(buildClusterNode, JTBuildCluster);
            VIOutput.Append(",");
            WriteBundleNodeItemsForBuildCluster(buildClusterNode);
            VIOutput.Append(",");
            AppendTerminals(buildClusterNode, true);
            AppendDownstreamNodes(buildClusterNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Writes one deep index per field of the output cluster. For example, a cluster {a, b{x,
        /// y}, c} gives the items 0, 1 and 4, because b adds 1 + 2 slots before c.
        /// </summary>
        private void WriteBundleNodeItemsForBuildCluster(BuildClusterNode buildClusterNode)
        {
            NIType clusterType = GetBuildClusterOutputClusterType(buildClusterNode);
            IEnumerable<PropertyPath> propertyPaths = GetPropertyPathsFromClusterFields(clusterType);
            this.WriteBundleNodeItems(clusterType, propertyPaths);
        }

        private static NIType GetBuildClusterOutputClusterType(BuildClusterNode buildClusterNode)
        {
            // The first output terminal carries the built cluster type. A node without outputs
            // makes First throw.
            return buildClusterNode.OutputTerminals.First().DataType;
        }

        private static IEnumerable<PropertyPath> GetPropertyPathsFromClusterFields(NIType clusterType)
        {
            return clusterType.GetFields().Select((field) => new PropertyPath(new[]{field.GetName()}));
        }

        /// <summary>
        /// Build Cluster Array visitor
        /// </summary>
        /// <param name="buildClusterArrayNode">The node to visit</param>
        protected override void VisitBuildClusterArrayNode(BuildClusterArrayNode buildClusterArrayNode)
        {
            AppendSimpleNode(buildClusterArrayNode, JTBuildClusterArray);
        }

        /// <summary>
        /// Build Index And Bundle Cluster Array visitor
        /// </summary>
        /// <param name="buildIndexAndBundleClusterArrayNode">The node to visit</param>
        protected override void VisitBuildIndexAndBundleClusterArrayNode(BuildIndexAndBundleClusterArrayNode buildIndexAndBundleClusterArrayNode)
        {
            AppendSimpleNode(buildIndexAndBundleClusterArrayNode, JTBuildIndexAndBundleClusterArray);
        }

        /// <summary>
        /// Call Chain visitor
        /// </summary>
        /// <param name="callChain">The node to visit</param>
        protected override void VisitCallChain(CallChain callChain)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(callChain, JTPrimitive).Append(",");
            AppendPair(JNPrimitiveId, 1999).Append(",");
            AppendTerminals(callChain);
            AppendDownstreamNodes(callChain);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Create User Event visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitCreateUserEvent(CreateUserEvent node)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(node, JTPrimitive).Append(",");
            AppendPair(JNPrimitiveId, 2073).Append(",");
            AppendTerminals(node);
            AppendDownstreamNodes(node);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// DestroyUserEvent visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitDestroyUserEvent(DestroyUserEvent node)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(node, JTPrimitive).Append(",");
            AppendPair(JNPrimitiveId, 2075).Append(",");
            AppendTerminals(node);
            AppendDownstreamNodes(node);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// FlushEventQueue visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitFlushEventQueue(FlushEventQueue node)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(node, JTPrimitive).Append(",");
            AppendPair(JNPrimitiveId, 2135).Append(",");
            AppendTerminals(node);
            AppendDownstreamNodes(node);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// GetTmiFromDfir visitor
        /// </summary>
        /// <param name="getRuntimeTmiNode">The node to visit</param>
        public void VisitGetRuntimeTmiNode(GetRuntimeTmiNode getRuntimeTmiNode)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(getRuntimeTmiNode, JTGetRuntimeTMI);
            VIOutput.Append(",");
            AppendTerminals(getRuntimeTmiNode);
            AppendDownstreamNodes(getRuntimeTmiNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Class Field Accessor visitor
        /// </summary>
        /// <param name="fieldAccessor">The node to visit</param>
        public void VisitClassFieldAccessor(ValueClassFieldAccessorNode fieldAccessor)
        {
            var propertyNodeType = PropertyNodeType.BundleOrUnbundle;
            VIOutput.Append(ObjectStart);
            WriteSpecialPropertyNodeTerminals(fieldAccessor, propertyNodeType);
            VIOutput.Append(",");
            WritePropertyNodeItems(fieldAccessor, propertyNodeType);
            // pdc holds the class's fields as a cluster type, serialized the same way as terminal
            // types.
            NIType type = TargetCommonTypes.CreateClusterFromClassFields(fieldAccessor.InstanceDataType);
            string jsonString = TypeSerializer.BasicTypeFromNIType(type, TypeInfo);
            VIOutput.Append(",");
            AppendPair(JNPrivateDataControlType, jsonString);
            AppendDownstreamNodes(fieldAccessor);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Unregister For Events visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitUnregisterForEvents(UnregisterForEvents node)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(node, JTPrimitive).Append(",");
            AppendPair(JNPrimitiveId, 2076).Append(",");
            AppendTerminals(node);
            AppendDownstreamNodes(node);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Register For Events visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitRegisterForEvents(RegisterForEvents node)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(node, JTRegisterForEvents).Append(",");
            if (node.InputTerminals.Any())
            {
                VIOutput.Append(JNTerminalInput.Quote()).Append(":");
                VIOutput.Append("[");
                bool needComma = false;
                foreach (var terminal in node.InputTerminals)
                {
                    if (needComma)
                    {
                        VIOutput.Append(",");
                    }

                    needComma = true;
                    VIOutput.Append(ObjectStart);
                    AppendTerminalInfo(terminal);

                    // Terminals before FirstEventTerminalIndex get only I, S and T. An event
                    // terminal also gets E, EP and possibly EF, but only when three things hold:
                    // its event source is found, its type has member events, and the selected
                    // event carries a refnum event code. Otherwise it is written like the others.
                    if (terminal.Index >= node.FirstEventTerminalIndex)
                    {
                        // Serialize the refnum event code if applicable
                        var eventSource = node.EventSources.FirstOrDefault(es => es.EventSource.Index == terminal.Index);
                        if (eventSource != null && eventSource.EventSource.DataType.HasMemberEvent())
                        {
                            var selectedEvent = eventSource.EventSource.DataType.GetEvents().FirstOrDefault(e => e.GetUserDefinedName().Equals(eventSource.SelectedEventName));
                            if (RefnumAttributes.HasRefnumEventCode(selectedEvent))
                            {
                                VIOutput.Append(",");
                                AppendPair(JNRegisterForEventsInputEventCode, RefnumAttributes.GetRefnumEventCode(selectedEvent));
                                // EP counts only the parameters that
                                // IncludeParameterInEventRegisterNode accepts, not every parameter
                                // of the event.
                                int numParameters = selectedEvent.GetParameters().Where(RefnumAttributes.IncludeParameterInEventRegisterNode).Count();
                                VIOutput.Append(",");
                                AppendPair(JNRegisterForEventsInputEventNumParameters, numParameters);
                                // EF is written, with this fixed value, only for refnum types that
                                // lack the UDR namespace and class attributes.
                                if (!terminal.DataType.HasRefnumUdrNamespaceAndClassAttributes())
                                {
                                    VIOutput.Append(",");
                                    AppendPair(JNRegisterForEventsInputEventFlags, 4194304u);
                                }
                            }
                        }
                    }

                    VIOutput.Append(ObjectEnd);
                }
                VIOutput.Append("]");
            }

            if (node.InputTerminals.Any() && node.OutputTerminals.Any())
            {
                VIOutput.Append(",");
            }

            AppendTerminals(JNTerminalOutput, node.OutputTerminals);
            AppendDownstreamNodes(node);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Generate User Event visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitGenerateUserEvent(GenerateUserEvent node)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(node, JTPrimitive).Append(",");
            AppendPair(JNPrimitiveId, 2074).Append(",");
            AppendTerminals(node);
            AppendDownstreamNodes(node);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Event Data Border Node (EDN) visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitEventDataBorderNode(EventDataBorderNode node)
        {
            // The event data node's output types are changed on the graph itself for the duration
            // of AppendSimpleNode. RestoreEventData must run afterwards so that later passes see
            // the original types.
            var oldTypes = ModifyEventDataTypesForSerialization(node);
            AppendSimpleNode(node, JTEventDataNode);
            RestoreEventData(oldTypes);
        }

        /// <summary>
        /// Temporarily replaces the output types of the event data node with the types expected by the runtime.
        /// </summary>
        /// <param name="node">The event data border node</param>
        /// <returns>The original types of the modified terminals</returns>
        private Dictionary<Terminal, NIType> ModifyEventDataTypesForSerialization(EventDataBorderNode node)
        {
            // Only terminals whose type is actually replaced are recorded, so restoring leaves all
            // other terminals untouched.
            var oldTypes = new Dictionary<Terminal, NIType>();
            foreach (var terminal in node.OutputTerminals)
            {
                NIType serializationType = GetEventDataTypeForSerialization(terminal.DataType);
                if (serializationType != NIType.Unset)
                {
                    oldTypes[terminal] = terminal.DataType;
                    terminal.DataType = serializationType;
                }
            }

            return oldTypes;
        }

        /// <summary>
        /// Restores the terminal types changed by <see cref="ModifyEventDataTypesForSerialization"/>.
        /// </summary>
        /// <param name="oldTypes">The original types of the modified terminals</param>
        private void RestoreEventData(Dictionary<Terminal, NIType> oldTypes)
        {
            foreach (var oldType in oldTypes)
            {
                oldType.Key.DataType = oldType.Value;
            }
        }

        /// <summary>
        /// Returns Unset, meaning "leave the terminal as it is", unless every one of these holds.
        /// The type is a cluster with an event-typed member named "UsrEvtRef". That event has
        /// exactly one parameter, which is not a cluster and is named "event data". The cluster
        /// also has its own "event data" member. Only in that case is a copy of the cluster
        /// returned, with the "event data" field renamed to the event's user-defined name.
        /// </summary>
        private static NIType GetEventDataTypeForSerialization(NIType dataType)
        {
            if (!dataType.IsCluster())
            {
                return NIType.Unset;
            }

            NIType userEventReference = dataType.GetMembers().FirstOrDefault(m => m.GetDataType().IsEvent() && m.GetUserDefinedName() == "UsrEvtRef");
            if (userEventReference == NIType.Unset)
            {
                return NIType.Unset;
            }

            var eventParameters = userEventReference.GetDataType().GetParameters();
            if (eventParameters.Count != 1)
            {
                return NIType.Unset;
            }

            NIType eventDataParameter = eventParameters.First();
            if (eventDataParameter.GetDataType().IsCluster())
            {
                return NIType.Unset;
            }

            if (eventDataParameter.GetUserDefinedName() != "event data")
            {
                return NIType.Unset;
            }

            string eventName = userEventReference.GetDataType().GetUserDefinedName();
            if (dataType.GetMembers().FirstOrDefault(m => m.GetUserDefinedName() == "event data") == NIType.Unset)
            {
                return NIType.Unset;
            }

            // A new type is built from the existing one. The original cluster type is not edited;
            // it is only swapped out on the terminal.
            NIClusterBuilder clusterBuilder = dataType.DefineClusterFromExisting();
            clusterBuilder.FieldBuilders.First(f => f.Name == "event data").Name = eventName;
            return clusterBuilder.CreateType();
        }

        /// <summary>
        /// EventFilter Border Node (EFN) visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitEventFilterBorderNode(EventFilterBorderNode node)
        {
            AppendSimpleNode(node, JTEventFilterNode);
        }

        /// <summary>
        /// Event Timeout visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitEventTimeout(EventTimeoutNode node)
        {
            AppendSimpleNode(node, JTEventTimeoutNode);
        }

        /// <summary>
        /// Left Dynamic Event Registration node visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitLeftDynamicEventRegistration(LeftDynamicEventRegistrationNode node)
        {
            AppendSimpleNode(node, JTLeftDynamicRegistration);
        }

        /// <summary>
        /// Right Dynamic Event Registration node visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitRightDynamicEventRegistration(RightDynamicEventRegistrationNode node)
        {
            AppendSimpleNode(node, JTRightDynamicRegistration);
        }

        /// <summary>
        /// Returns codes for events (this may differ from the DFIR enum)
        /// </summary>
        /// <param name="eventKind">Type of event</param>
        /// <returns>Code for the given EventKind</returns>
        private int GetEventKindCode(EventKind eventKind)
        {
            switch (eventKind)
            {
                case EventKind.PanelEvent:
                    return 0;
                case EventKind.UserEvent:
                    return 1;
                case EventKind.ValueChangeEvent:
                    return 20;
                case EventKind.ValueChangeWithTimeoutEvent:
                    return 21;
                case EventKind.ActiveXEvent:
                    return 25;
                case EventKind.DynamicContinuationEvent:
                    return 1000;
                case EventKind.DynamicEvent:
                    return 1001;
                default:
                    // An unknown kind is logged and then written as 0, the same code as
                    // PanelEvent.
                    Log.ReportErrorInternal(2022080924u, "Could not find a code for the given EventKind");
                    return 0;
            }
        }

        /// <summary>
        /// Event Structure visitor
        /// </summary>
        /// <param name="eventStructure">The node to visit</param>
        protected override async Task VisitEventStructureAsync(EventStructure eventStructure)
        {
            // Each spec is written to the es array. For dynamic kinds, serializing it also
            // registers it with the native compiler library.
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(eventStructure, JTEventStructure);
            VIOutput.Append(",");
            bool needComma = false;
            VIOutput.Append("es".Quote()).Append(":");
            VIOutput.Append("[");
            foreach (var spec in eventStructure.EventSpecs)
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                VIOutput.Append(ObjectStart);
                uint eventCode = EventInteropUtilities.NativeEventCodeFromEventCode(spec.EventCode, spec.IsFilterable, spec.IsNotifiable);
                AppendEventSpecData(spec, eventStructure, eventCode);
                VIOutput.Append(ObjectEnd);

                RegisterEventWithNativeLibrary(eventStructure, spec, eventCode);
            }

            VIOutput.Append("]");
            VIOutput.Append(",");

            await VisitStructureAsync(eventStructure);
            VIOutput.Append(ObjectEnd);
        }

        private void AppendEventSpecData(EventSpec spec, EventStructure eventStructure, uint eventCode)
        {
            AppendPair("diagramIndex", spec.DiagramIndex);
            VIOutput.Append(",");
            AppendPair("source", (int)spec.EventSourceKind);
            VIOutput.Append(",");
            AppendPair("regFlags", spec.LimitInstances ? EventInteropUtilities.NativeInstanceLimitFromInstanceLimit(spec.InstanceLimit) : 0);
            VIOutput.Append(",");
            AppendPair("eSource", GetEventKindCode(spec.EventKind));
            VIOutput.Append(",");
            // This key constant is shared with the timed loop structure type, so renaming it
            // changes both.
            AppendPair(JTTimedLoopTimedStructureType, eventCode);
            VIOutput.Append(",");
            AppendPair("eFlags", GetEventFlags(spec));
            VIOutput.Append(",");
            // Dynamic sources write their dynamic source id and dynamic index. All other sources
            // write their panel source id and index 0.
            AppendPair("ddoUID", spec.EventSourceKind == EventSourceKind.Dynamic ? spec.DynamicEventSourceId : spec.PanelEventSourceId);
            VIOutput.Append(",");
            AppendPair("dynIndex", spec.EventSourceKind == EventSourceKind.Dynamic ? GetDynamicIndex(spec, eventStructure) : 0);
        }

        /// <summary>
        /// Converts the spec's DFIR event index into the native index, using the flattened event
        /// lists of the left dynamic registration's type. The structure must have that
        /// registration.
        /// </summary>
        private static int GetDynamicIndex(EventSpec spec, EventStructure eventStructure)
        {
            var eventTypeWithRegistration = eventStructure.LeftDynamicEventRegistration.DynamicEventType;
            var eventsAndClusters = FindEventTypeWalker.FindAllEventsAndClusters(eventTypeWithRegistration).ToList();
            var events = FindEventTypeWalker.FindAllEvents(eventTypeWithRegistration).ToList();
            return EventInteropUtilities.NativeEventIndexFromEventIndex(spec.DynamicEventIndex, eventsAndClusters, events);
        }

        /// <summary>
        /// Only panel events get flag 1; every other kind writes 0.
        /// </summary>
        private static uint GetEventFlags(EventSpec spec)
        {
            // This is only defined to work with UI events
            if (spec.EventKind != EventKind.PanelEvent)
            {
                return 0;
            }

            return 1u;
        }

        /// <summary>
        /// Only dynamic and dynamic continuation events are registered. Continuation events use the
        /// panel source id and native index 0.
        /// </summary>
        private void RegisterEventWithNativeLibrary(EventStructure eventStructure, EventSpec spec, uint eventCode)
        {
            int sourceId;
            int nativeIndex;
            switch (spec.EventKind)
            {
                case EventKind.DynamicContinuationEvent:
                    sourceId = spec.PanelEventSourceId;
                    nativeIndex = 0;
                    break;
                case EventKind.DynamicEvent:
                    sourceId = spec.DynamicEventSourceId;
                    nativeIndex = GetDynamicIndex(spec, eventStructure);
                    break;
                default:
                    return;
            }

            // The serialized type is unescaped first, because the registration takes the raw type
            // text rather than a JSON string literal.
            string typeString = JsonSerializationHelper.UnescapeStringLiteral(TypeSerializer.BasicTypeFromNIType(spec.EventDataType.GetElementType(), false, TypeInfo));
            NativeCompilerLibrary.Instance.RegisterUIEventParameters(eventCode, sourceId, nativeIndex, typeString);
        }

        /// <summary>
        /// Returns true if the constants are strings; else, they are PFTypes.
        /// </summary>
        /// <param name="ranges"></param>
        /// <returns>bool</returns>
        private static bool RangeIsString(ReadOnlyCollection<CaseSelectorRange> ranges)
        {
            if (ranges.Any())
            {
                return ranges.First().Range.LowValue is string;
            }

            return false;
        }

        /// <summary>
        /// Case Selector visitor
        /// </summary>
        /// <param name="caseSelector">The node to visit</param>
        protected override void VisitCaseSelector(CaseSelector caseSelector)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(caseSelector, JTCaseSelector);
            VIOutput.Append(",");
            VIOutput.Append(JNCaseRange.Quote());
            VIOutput.Append(":");
            VIOutput.Append("[");
            bool needComma = false;

            IEnumerable<CaseSelectorRange> sortedRanges = null;
            // RangeIsString looks only at the first range, so all ranges of one selector are taken
            // to share one value type.
            if (RangeIsString(caseSelector.Ranges))
            {
                // String ranges sort with the same case rule the structure uses for matching. With
                // IgnoreUpperLowercase set, "b" and "B" compare equal and keep their original
                // relative order, because OrderBy is stable.
                var comparer = ((CaseStructure)caseSelector.ParentStructure).IgnoreUpperLowercase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

                sortedRanges = caseSelector.Ranges.OrderBy(caseRange => (string)caseRange.Range.LowValue, comparer);
            }
            else
            {
                sortedRanges = from CaseSelectorRange caseRange in caseSelector.Ranges
                               orderby (IComparable)caseRange.Range.LowValue
                               select caseRange as CaseSelectorRange;
            }
            foreach (var range in sortedRanges)
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                VIOutput.Append(ObjectStart);
                // Each range becomes an object with a single key. The key is the escaped text of
                // the range and the value is its diagram index.
                VIOutput.Append(range.Range.ToString().EscapeStringLiteral(true));
                VIOutput.Append(":");
                VIOutput.Append(range.DiagramIndex);
                VIOutput.Append(ObjectEnd);
            }

            var defaultDiagramIndex = caseSelector.DefaultDiagramIndex;
            VIOutput.Append("]");
            VIOutput.Append(",");
            AppendPair(JNCaseDefaultIndex, defaultDiagramIndex);
            VIOutput.Append(",");
            AppendTerminals(caseSelector);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Case Structure visitor (block visit)
        /// </summary>
        /// <param name="caseStructure">The node to visit</param>
        protected override void VisitCaseStructure(CaseStructure caseStructure)
        {
            Log.Assert(3922988225u, false, "Should not get here");
            base.VisitCaseStructure(caseStructure);
        }

        /// <summary>
        /// Case Structure visitor (async visit)
        /// </summary>
        /// <param name="caseStructure">The node to visit</param>
        protected override async Task VisitCaseStructureAsync(CaseStructure caseStructure)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(caseStructure, JTCaseStructure);
            VIOutput.Append(",");

            AppendPair(JNCaseStructureIgnore, caseStructure.IgnoreUpperLowercase ? "true" : "false");
            VIOutput.Append(",");

            /*
             * from CaseStructure node - we need to emit its two diagrams
             */
            await VisitStructureAsync(caseStructure);

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Coercion visitor
        /// </summary>
        /// <param name="coercionNode">The node to visit</param>
        protected override void VisitCoercionNode(CoercionNode coercionNode)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(coercionNode, JTCoercion);
            VIOutput.Append(",");
            AppendPair(JNInplaceness, (int)coercionNode.Inplaceness);
            VIOutput.Append(",");
            AppendTerminals(coercionNode);
            AppendDownstreamNodes(coercionNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Serialize the specified  CompoundArithmetic Node as a Primitive instead of as a CompoundArithmeticNode.
        /// Compound Arithmetic nodes can be executed thorugh the primtive path in the case that there is two inputs, and no inverted inputs/outputs.
        /// </summary>
        private void SerializeCompoundArithmeticNodeAsPrimitive(CompoundArithmeticNode compoundArithmeticNode, int primitiveId)
        {
            VIOutput.Append(ObjectStart);

            AppendNodeType(JTPrimitive).Append(",");
            if (compoundArithmeticNode.HardBreakpoint)
            {
                AppendPair(JNHardBreakpoint, true).Append(",");
            }

            AppendNodeSourceId(compoundArithmeticNode).Append(",");

            if (Debug)
            {
                AppendComment(compoundArithmeticNode.ToString().Substring(33), true);
            }
            AppendPair(JNPrimitiveId, primitiveId).Append(",");

            // When SerializeOverrideAttributes writes anything it ends with a comma, so the
            // terminals can follow directly.
            if (_attributeTokenOverrides != null)
            {
                SerializeOverrideAttributes(compoundArithmeticNode);
            }

            AppendTerminals(compoundArithmeticNode);
            AppendDownstreamNodes(compoundArithmeticNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Compound Arithmetic visitor
        /// </summary>
        /// <param name="compoundArithmeticNode">The node to visit</param>
        protected override void VisitCompoundArithmeticNode(CompoundArithmeticNode compoundArithmeticNode)
        {
            // NCG can serialize 2-input, non-inverted compound arithmetic nodes as a primitive.
            if (compoundArithmeticNode.NumberOfInputs == 2 && !compoundArithmeticNode.AnyInvertedInputs && !compoundArithmeticNode.InvertedOutput)
            {
                // Only a node with two inputs and no inversion anywhere takes the primitive path,
                // using the fixed id below for its mode. Every other node is written as cpdArith
                // with ci and co.
                var resourceID = 0;
                switch (compoundArithmeticNode.Mode)
                {
                    case CompoundArithmeticNodeMode.Add:
                        resourceID = 1050;
                        break;
                    case CompoundArithmeticNodeMode.Multiply:
                        resourceID = 1052;
                        break;
                    case CompoundArithmeticNodeMode.OptBAnd:
                        resourceID = 1061;
                        break;
                    case CompoundArithmeticNodeMode.OptBOr:
                        resourceID = 1062;
                        break;
                    case CompoundArithmeticNodeMode.OptBXOr:
                        resourceID = 1063;
                        break;
                }

                SerializeCompoundArithmeticNodeAsPrimitive(compoundArithmeticNode, resourceID);
                return;
            }

            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(compoundArithmeticNode, JTCompoundArithmetic);
            VIOutput.Append(",");
            AppendPair(JNPrimitiveId, compoundArithmeticNode.Mode.ToStaticResourceId());
            VIOutput.Append(",");
            bool needComma;
            VIOutput.Append(JNCpdInvertedInputs.Quote()).Append(":").Append("[");
            needComma = false;
            foreach (var invertedInput in compoundArithmeticNode.InvertedInputs)
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                VIOutput.Append(invertedInput ? "true" : "false");
            }

            VIOutput.Append("]");
            VIOutput.Append(",");
            AppendPair(JNCpdInvertedOutput, compoundArithmeticNode.InvertedOutput ? "true" : "false");
            VIOutput.Append(",");
            AppendTerminals(compoundArithmeticNode);
            AppendDownstreamNodes(compoundArithmeticNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Concatenate visitor
        /// </summary>
        /// <param name="concatenateNode">The node to visit</param>
        protected override void VisitConcatenateNode(ConcatenateNode concatenateNode)
        {
            AppendSimpleNode(concatenateNode, JTConcatenate);
        }

        /// <summary>
        /// Constant (value node) visitor
        /// </summary>
        /// <param name="constant">The node to visit</param>
        protected override void VisitConstant(Constant constant)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(constant, JTConstant).Append(",");
            AppendTerminals(constant).Append(",");
            AppendPair(JNConstantValueId, RegisterValueForMarshaling(constant.DataType, constant.Value));

            AppendDownstreamNodes(constant);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Data Accessor visitor
        /// </summary>
        /// <param name="dataAccessor">The node to visit</param>
        protected override void VisitDataAccessor(DataAccessor dataAccessor)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(dataAccessor, JTData);
            VIOutput.Append(",");
            AppendPair(JNDataItemName, JsonSerializationHelper.EscapeStringLiteral(dataAccessor.DataItem.Name, true));
            VIOutput.Append(",");
            AppendPair(JNDataItemId, GetDataItemUniqueId(dataAccessor.DataItem));
            VIOutput.Append(",");
            AppendTerminals(dataAccessor);
            AppendDownstreamNodes(dataAccessor);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Decimate 1D Array visitor
        /// </summary>
        /// <param name="decimateArrayNode">The node to visit</param>
        protected override void VisitDecimate1DArrayNode(Decimate1DArrayNode decimateArrayNode)
        {
            AppendSimpleNode(decimateArrayNode, JTDecimateArray);
        }

        /// <summary>
        /// Delete From Array visitor
        /// </summary>
        /// <param name="deleteFromArrayNode">The node to visit</param>
        protected override void VisitDeleteFromArrayNode(DeleteFromArrayNode deleteFromArrayNode)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(deleteFromArrayNode, JTDeleteFromArray).Append(",");

            var inputs = deleteFromArrayNode.InputTerminals;

            var outputs = deleteFromArrayNode.OutputTerminals;
            AppendTerminals(JNTerminalInput, inputs).Append(",");
            AppendTerminals(JNTerminalOutput, outputs);
            AppendDownstreamNodes(deleteFromArrayNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Diagram visitor (block visit)
        /// </summary>
        /// <remarks>
        /// We want to emit nodes separately from wires and there apparently is no pretty way to enforce that ordering.
        /// </remarks>
        /// <param name="diagram">The node to visit</param>
        protected override void VisitDiagram(Diagram diagram)
        {
            throw new InvalidOperationException("Should not reach non async version");
        }

        /// <summary>
        /// Diagram visitor (async visit)
        /// </summary>
        /// <remarks>
        /// We want to emit nodes separately from wires and there apparently is no pretty way to enforce that ordering.
        /// </remarks>
        /// <param name="diagram">The node to visit</param>
        protected override async Task VisitDiagramAsync(Diagram diagram)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(diagram, JTDiagram);
            VIOutput.Append(",");
            VIOutput.Append(JNDiagramNodes.Quote()).Append(":");
            VIOutput.Append("[");

            using (var wires = new Utf8StringBuilder())
            {
                // Each diagram's wires must land in its own W array, but nested structures are
                // visited while this diagram is still open, and VisitWire always writes to
                // WiresOutput. The enclosing diagram's wires are moved aside here and put back
                // after this diagram closes, so an inner diagram's wires never mix with the outer
                // ones.
                wires.Append(WiresOutput);
                WiresOutput.Clear();

                // debug points are to be emitted last and sorted by unique ID
                // this ensures that debug behavior does not depend on internal processing order
                var debugPoints = new List<Node>();

                bool wiresNeedComma = false;
                bool nodesNeedComma = false;
                foreach (var node in diagram.Nodes)
                {
                    if (node is Wire)
                    {
                        // Wires go to WiresOutput and other nodes go to VIOutput, so each list
                        // keeps its own comma flag. The comma is written before an element, never
                        // after it, so neither array ends with one.
                        if (wiresNeedComma)
                        {
                            WiresOutput.Append(",");
                        }
                        else
                        {
                            wiresNeedComma = true;
                        }
                    }
                    else if (node is FeedbackOutputNode)
                    {
                        // feedback nodes are handled whole-cloth by the FeedbackInput
                        continue;
                    }
                    else if (node is DebugPoint)
                    {
                        debugPoints.Add(node);
                        continue;
                    }
                    else
                    {
                        if (nodesNeedComma)
                        {
                            VIOutput.Append(",");
                        }
                        else
                        {
                            nodesNeedComma = true;
                        }
                    }

                    await node.AcceptVisitorAsync(this);
                }

                // Debug points share nodesNeedComma with the ordinary nodes, so they are added to
                // the end of the same N array.
                foreach (var debugPoint in debugPoints.OrderBy(n => n.UniqueId))
                {
                    if (nodesNeedComma)
                    {
                        VIOutput.Append(",");
                    }
                    else
                    {
                        nodesNeedComma = true;
                    }

                    await debugPoint.AcceptVisitorAsync(this);
                }

                VIOutput.Append("]") // nodes are written to nodes bit, the wires need to go into the wires bit...
                        .Append(",")
                        .Append(JNDiagramWires.Quote()).Append(":");

                VIOutput.Append("[");
                // A diagram without wires still writes "W":[]. Nested diagrams have already taken
                // their wires out, so whatever is left here belongs to this diagram alone.
                if (WiresOutput.Length != 0)
                {
                    VIOutput.Append(WiresOutput);
                    WiresOutput.Clear();
                }

                VIOutput.Append("]");

                VIOutput.Append(ObjectEnd);

                // restore the wires of the enclosing diagram
                WiresOutput.Append(wires);
            }
        }

        /// <summary>
        /// Disable Structure visitor (block visit)
        /// </summary>
        /// <param name="disableStructure">The node to visit</param>
        protected override void VisitDisableStructure(DisableStructure disableStructure)
        {
            Log.Assert(2978936467u, false, "Should not get here");
            base.VisitDisableStructure(disableStructure);
        }

        /// <summary>
        /// Disable Structure visitor (async visit)
        /// </summary>
        /// <param name="disableStructure">The node to visit</param>
        protected override async Task VisitDisableStructureAsync(DisableStructure disableStructure)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(disableStructure, JTDisableStructure);
            VIOutput.Append(",");
            // The active frame index is written, but VisitStructureAsync still serializes every
            // frame's diagram.
            AppendPair(JNDisableActiveFrameIndex, disableStructure.ActiveFrame.FrameIndex);
            VIOutput.Append(",");

            await VisitStructureAsync(disableStructure);
            VIOutput.Append(ObjectEnd);
        }
        
        /// <summary>
        /// Feedback Init Node visitor
        /// </summary>
        /// <param name="feedbackInitNode">The node to visit</param>
        protected override void VisitFeedbackInitNode(FeedbackInitNode feedbackInitNode)
        {
            Log.Assert(4001977079u, false, "JSONSerializer assertion failure");
        }
        
        /// <summary>
        /// Feedback Input Node visitor
        /// </summary>
        /// <param name="feedbackInputNode">The node to visit</param>
        protected override void VisitFeedbackInputNode(FeedbackInputNode feedbackInputNode)
        {
            // Writes the whole feedback node as one object. The output half comes first under fo.
            // Then come x and ft for feedback-initialized nodes, then e, n and an optional d, and
            // finally the input half under fi. The diagram walk skips the output node, so this is
            // its only place in the output.
            VIOutput.Append(ObjectStart);
            AppendNodeType(JTFeedback);
            VIOutput.Append(",").Append(JNFeedbackOutput.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(feedbackInputNode.OutputNode).Append(",");
            AppendTerminals(feedbackInputNode.OutputNode);
            AppendDownstreamNodes(feedbackInputNode.OutputNode);
            VIOutput.Append(ObjectEnd);
            if (feedbackInputNode.InitStyle == InitStyle.Feedback)
            {
                VIOutput.Append(",");
                Log.Assert(2854970268u, feedbackInputNode.InitBorderNode != null, "Expected to have init border node");
                int initIndex;
                // The init border node sits on a loop whose index VisitLoopAsync stored before
                // visiting the loop body. If the entry is missing, that is asserted and the index
                // is then written as 0.
                bool hasIndex = _loopWithFeedbackInitializerIndices.TryGetValue((Loop)feedbackInputNode.InitBorderNode.ParentStructure, out initIndex);
                Log.Assert(2682421966u, hasIndex, "Expected to have specified initializer index for loop");
                AppendPair(JNFeedbackIndex, initIndex);

                VIOutput.Append(",");
                VIOutput.Append(JNFeedbackInit.Quote()).Append(":").Append(ObjectStart);
                AppendNodeSourceId(feedbackInputNode.InitBorderNode).Append(",");
                AppendTerminals(feedbackInputNode.InitBorderNode);
                AppendDownstreamNodes(feedbackInputNode.InitBorderNode);
                VIOutput.Append(ObjectEnd);
            }

            // e is present only when an enable terminal exists, and it is then always true.
            if (feedbackInputNode.EnableTerminal != null)
            {
                VIOutput.Append(",");
                AppendPair(JNFeedbackHasEnable, feedbackInputNode.EnableTerminal != null);
            }

            VIOutput.Append(",");
            AppendPair(JNFeedbackInitMode, (int)feedbackInputNode.InitStyle);

            // A delay of 1 writes no d key, so a missing d means 1.
            if (feedbackInputNode.Delay != 1)
            {
                VIOutput.Append(",");
                AppendPair(JNFeedbackDelay, feedbackInputNode.Delay);
            }

            VIOutput.Append(",").Append(JNFeedbackInput.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(feedbackInputNode).Append(",");
            AppendTerminals(feedbackInputNode);
            AppendDownstreamNodes(feedbackInputNode);
            VIOutput.Append(ObjectEnd);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Feedback Output Node visitor
        /// </summary>
        /// <param name="feedbackOutputNode">The node to visit</param>
        protected override void VisitFeedbackOutputNode(FeedbackOutputNode feedbackOutputNode)
        {
            Log.Assert(4126483850u, false, "JSONSerializer assertion failure");
        }

        /// <summary>
        /// For Loop visitor (block visit)
        /// </summary>
        /// <param name="forLoop">The node to visit</param>
        protected override void VisitForLoop(ForLoop forLoop)
        {
            Log.Assert(1833192956u, false, "Should not get here");
            base.VisitForLoop(forLoop);
        }

        /// <summary>
        /// For Loop visitor (async visit)
        /// </summary>
        /// <param name="forLoop">The node to visit</param>
        protected override async Task VisitForLoopAsync(ForLoop forLoop)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(forLoop, JTForLoop);
            VIOutput.Append(",");
            await this.VisitLoopAsync(forLoop);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Format String visitor
        /// </summary>
        /// <param name="formatIntoStringNode">The node to visit</param>
        protected override void VisitFormatIntoStringNode(FormatIntoStringNode formatIntoStringNode)
        {
            AppendSimpleNode(formatIntoStringNode, JTFormatIntoString);
        }

        /// <summary>
        /// Frame visitor (block visit)
        /// </summary>
        /// <param name="frame">The node to visit</param>
        protected override void VisitFrame(Frame frame)
        {
            Log.Assert(2229197749u, false, "Should not get here");
            base.VisitFrame(frame);
        }

        /// <summary>
        /// Frame visitor (async visit)
        /// </summary>
        /// <param name="frame">The node to visit</param>
        protected override async Task VisitFrameAsync(Frame frame)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(frame, JTFrame);
            VIOutput.Append(",");
            AppendPair(JNFrameCodeProcedure, (int)frame.GetCodeProcedure()).Append(",");
            await VisitStructureAsync(frame);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Initialize Array Node visitor
        /// </summary>
        /// <param name="initializeArrayNode">The node to visit</param>
        protected override void VisitInitializeArrayNode(InitializeArrayNode initializeArrayNode)
        {
            AppendSimpleNode(initializeArrayNode, JTInitializeArray);
        }

        /// <summary>
        /// InPlaceElement visitor (async visit)
        /// </summary>
        /// <param name="inPlaceElementStructure">The node to visit</param>
        protected override async Task VisitInPlaceElementStructureAsync(InPlaceElementStructure inPlaceElementStructure)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(inPlaceElementStructure, JTInPlaceElementStructure);
            VIOutput.Append(",");
            await VisitStructureAsync(inPlaceElementStructure);
            VIOutput.Append(ObjectEnd);
        }
        
        /// <summary>
        /// In Place Element Data Value Reference Read Poser visitor
        /// </summary>
        /// <param name="dataValueReferenceReadPoser">The node to visit</param>
        protected override void VisitDataValueReferenceReadPoser(DataValueReferenceReadPoser dataValueReferenceReadPoser)
        {
            Log.Assert(2979059559u, false, "JSONSerializer assertion failure");
        }
        
        /// <summary>
        /// Data Value Reference Write Poser visitor
        /// </summary>
        /// <param name="dataValueReferenceWritePoser">The node to visit</param>
        protected override void VisitDataValueReferenceWritePoser(DataValueReferenceWritePoser dataValueReferenceWritePoser)
        {
            // This follows the same pairing as the shift registers. The read poser is written here
            // under readposr, because the border loop skips IReadPoser and the read poser's own
            // visitor only asserts.
            VIOutput.Append(ObjectStart);
            AppendNodeType(JTDataValueReferenceReadWritePoser);
            VIOutput.Append(",");
            VIOutput.Append(JNDataValueReferenceReadPoser.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(dataValueReferenceWritePoser.ReadPoser).Append(",");
            AppendTerminals(dataValueReferenceWritePoser.ReadPoser);
            VIOutput.Append(ObjectEnd).Append(",");
            VIOutput.Append(JNDataValueReferenceWritePoser.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(dataValueReferenceWritePoser).Append(",");
            AppendTerminals(dataValueReferenceWritePoser);
            VIOutput.Append(ObjectEnd).Append(ObjectEnd);
        }

        /// <summary>
        /// In Place Element Array Index Read Poser visitor
        /// </summary>
        /// <param name="arrayIndexReplaceReadPoser">The node to visit</param>
        protected override void VisitArrayIndexReplaceReadPoser(ArrayIndexReplaceReadPoser arrayIndexReplaceReadPoser)
        {
            Log.Assert(3494871833u, false, "JSONSerializer assertion failure");
        }

        /// <summary>
        /// Array Index Replace Write Poser visitor
        /// </summary>
        /// <param name="arrayIndexReplaceWritePoser">The node to visit</param>
        protected override void VisitArrayIndexReplaceWritePoser(ArrayIndexReplaceWritePoser arrayIndexReplaceWritePoser)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeType(JTArrayIndexReplaceReadWritePoser);
            VIOutput.Append(",");
            AppendPair(JNArrayIndexReplaceNumChunks, arrayIndexReplaceWritePoser.NumberOfChunks).Append(",");
            VIOutput.Append(JNArrayIndexReplaceReadPoser.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(arrayIndexReplaceWritePoser.ReadPoser).Append(",");
            AppendTerminals(arrayIndexReplaceWritePoser.ReadPoser);
            VIOutput.Append(ObjectEnd).Append(",");
            VIOutput.Append(JNArrayIndexReplaceWritePoser.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(arrayIndexReplaceWritePoser).Append(",");
            AppendTerminals(arrayIndexReplaceWritePoser);
            VIOutput.Append(ObjectEnd).Append(ObjectEnd);
        }

        /// <summary>
        /// In Place Element Unbundle Bundle Read Poser visitor
        /// </summary>
        /// <param name="unbundleBundleReadPoser">The node to visit</param>
        protected override void VisitUnbundleBundleReadPoser(UnbundleBundleReadPoser unbundleBundleReadPoser)
        {
            Log.Assert(932733509u, false, "JSONSerializer assertion failure");
        }

        /// <summary>
        /// Unbundle Bundle Write Poser visitor
        /// </summary>
        /// <param name="unbundleBundleWritePoser">The node to visit</param>
        protected override void VisitUnbundleBundleWritePoser(UnbundleBundleWritePoser unbundleBundleWritePoser)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeType(JTUnbundleBundleReadWritePoser);
            VIOutput.Append(",");
            VIOutput.Append(JNUnbundleBundleReadPoser.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(unbundleBundleWritePoser.ReadPoser).Append(",");
            AppendTerminals(unbundleBundleWritePoser.ReadPoser);
            VIOutput.Append(ObjectEnd).Append(",");
            VIOutput.Append(JNUnbundleBundleWritePoser.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(unbundleBundleWritePoser).Append(",");
            AppendTerminals(unbundleBundleWritePoser);
            VIOutput.Append(ObjectEnd).Append(",");
            WritePropertyNodeItems(unbundleBundleWritePoser, PropertyNodeType.BundleOrUnbundle);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Insert Into Array visitor
        /// </summary>
        /// <param name="insertIntoArrayNode">The node to visit</param>
        protected override void VisitInsertIntoArrayNode(InsertIntoArrayNode insertIntoArrayNode)
        {
            AppendSimpleNode(insertIntoArrayNode, JTInsertIntoArray);
        }

        /// <summary>
        /// Interleave Array visitor
        /// </summary>
        /// <param name="interleaveArrayNode">The node to visit</param>
        protected override void VisitInterleaveArrayNode(InterleaveArrayNode interleaveArrayNode)
        {
            AppendSimpleNode(interleaveArrayNode, JTInterleaveArray);
        }

        /// <summary>
        /// Left Shift Register visitor
        /// Do nothing - The nodes are serialized as right shift nodes, so this visit does nothing.
        /// </summary>
        /// <param name="leftShiftRegister">The node to visit</param>
        protected override void VisitLeftShiftRegister(LeftShiftRegister leftShiftRegister)
        {
            // Left shift registers are only used to determine the associated right shift register
        }

        /// <summary>
        /// Legacy primitive visitor
        /// </summary>
        /// <param name="legacyPrimitive">LegacyPrimitive to visit</param>
        public void VisitLegacyPrimitive(LegacyPrimitive legacyPrimitive)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(legacyPrimitive, JTPrimitive).Append(",");
            AppendPair(JNPrimitiveId, legacyPrimitive.ResourceId).Append(",");
            SerializeLegacyCommon(legacyPrimitive);
        }

        /// <summary>
        /// Legacy node visitor
        /// </summary>
        /// <param name="legacyNode">LegacyNode to visit</param>
        public void VisitLegacyNode(LegacyNode legacyNode)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(legacyNode, legacyNode.Resource).Append(",");
            SerializeLegacyCommon(legacyNode);
        }

        /// <summary>
        /// Finishes a node object that VisitLegacyPrimitive or VisitLegacyNode opened. It writes
        /// the optional overrides, the a object, the terminals and the closing brace.
        /// </summary>
        private void SerializeLegacyCommon(LegacyBase legacy)
        {
            if (_attributeTokenOverrides != null)
            {
                SerializeOverrideAttributes(legacy);
            }

            // get rid of empty attributes
            if (legacy.Attributes.Any())
            {
                VIOutput.Append(JNAttributes.Quote()).Append(":").Append(ObjectStart);

                bool needComma = false;

                foreach (var attr in legacy.Attributes)
                {
                    if (needComma)
                    {
                        VIOutput.Append(",");
                    }
                    needComma = true;

                    // Attribute values may only be bool, int or string. Any other type throws
                    // NotImplementedException naming the value.
                    if (attr.Value is bool)
                    {
                        AppendPair(attr.Key, (bool) attr.Value);
                    }
                    else if (attr.Value is int)
                    {
                        AppendPair(attr.Key, (int) attr.Value);
                    }
                    else if (attr.Value is string)
                    {
                        AppendPair(attr.Key, QuoteAndEscape((string) attr.Value));
                    }
                    else
                    {
                        throw new NotImplementedException("unhandled attribute type: " + attr.Value);
                    }
                }

                // This trailing comma separates the a object from the terminal lists that follow.
                VIOutput.Append(ObjectEnd).Append(",");
            }

            AppendTerminals(legacy);
            AppendDownstreamNodes(legacy);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Loop block visitor
        /// </summary>
        /// <param name="loop">The loop to visit</param>
        protected override void VisitLoop(Loop loop)
        {
            Log.Assert(3157080986u, false, "Should not get here");
            base.VisitLoop(loop);
        }

        /// <summary>
        /// Timed Loop visitor
        /// </summary>
        /// <param name="nativeTimedLoop">The node to visit</param>
        public void VisitNativeTimedLoop(NativeTimedLoop nativeTimedLoop)
        {
            Log.Assert(3136666086u, false, "Should not get here");
        }

        /// <summary>
        /// Timed Loop visitor
        /// </summary>
        /// <param name="nativeTimedLoop">The node to visit</param>
        public async Task VisitNativeTimedLoopAsync(NativeTimedLoop nativeTimedLoop)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(nativeTimedLoop, JTTimedLoop);
            VIOutput.Append(",");
            AppendPair(JTTimedLoopAlarm, QuoteAndEscape(nativeTimedLoop.AlarmName)).Append(",");
            AppendPair(JTTimedLoopDefaultSourceName, QuoteAndEscape(nativeTimedLoop.DefaultSourceName)).Append(",");
            AppendPair(JTTimedLoopDefaultSourceType, QuoteAndEscape(nativeTimedLoop.DefaultSourceType)).Append(",");
            AppendPair(JTTimedLoopSourceWired, nativeTimedLoop.IsSourceWired).Append(",");
            AppendPair(JTTimedLoopStructureNameWired, nativeTimedLoop.IsStructureNameWired).Append(",");
            AppendPair(JTTimedLoopTimedStructureType, (uint)nativeTimedLoop.StructureType).Append(",");
            await VisitLoopAsync(nativeTimedLoop);
            VIOutput.Append(ObjectEnd); // loop end
        }

        /// <summary>
        /// Loop block visitor
        /// </summary>
        /// <param name="loop">The loop to visit</param>
        protected override async Task VisitLoopAsync(Loop loop)
        {
            // A loop without a LoopCondition node is written as StopIfTrue.
            LoopConditionType loopConditionType = loop.LoopCondition != null ? loop.LoopCondition.LoopConditionMode : LoopConditionType.StopIfTrue;
            AppendPair(JNLoopCondition, loopConditionType).Append(",");

            // Each loop that holds a FeedbackInitNode gets the next index, starting at 1, in the
            // order loops are visited. The index is recorded before the loop body is visited, so a
            // feedback node inside can read it back in VisitFeedbackInputNode. The count carries
            // over between SerializeAsync calls on the same instance.
            if(loop.BorderNodes.OfType<FeedbackInitNode>().Any())
            {
                int loopIndex = _loopWithFeedbackInitializerIndices.Count() + 1;
                _loopWithFeedbackInitializerIndices[loop] = loopIndex;
                AppendPair(JNFeedbackIndex, loopIndex).Append(",");
            }

            await VisitStructureAsync(loop);
        }

        /// <summary>
        /// Loop Condition visitor
        /// </summary>
        /// <param name="loopCondition">The node to visit</param>
        protected override void VisitLoopCondition(LoopCondition loopCondition)
        {
            AppendSimpleNode(loopCondition, JTLoopCondition);
        }

        /// <summary>
        /// Loop Index visitor
        /// </summary>
        /// <param name="loopIndex">The node to visit</param>
        protected override void VisitLoopIndex(LoopIndex loopIndex)
        {
            AppendSimpleNode(loopIndex, JTLoopIndex);
        }

        /// <summary>
        /// Loop Max visitor
        /// </summary>
        /// <param name="loopMax">The node to visit</param>
        protected override void VisitLoopMax(LoopMax loopMax)
        {
            AppendSimpleNode(loopMax, JTLoopMax);
        }

        /// <summary>
        /// Returns the terminals unchanged unless two things hold: the method type carries
        /// call-index attributes, and some call index among the first Terminals.Count parameters is
        /// lower than the one before it. For example, indices 0, 2, 1 trigger a sort, while 0, 1, 1
        /// or 0, 2, 3 do not. When there are fewer parameters than terminals, no reordering happens
        /// either.
        /// </summary>
        private static IEnumerable<Terminal> ReorderTerminalsInPositionOrder(MethodCall methodCall)
        {
            var previousIndex = 0;
            var needsSort = false;
            NIType[] parameters = null;

            var methodType = methodCall.MethodType;
            // Reorder the inputs for method calls with vital signs so that Connector Pane order and Attribute order match for
            // the off-diagram UI.
            NIType callIndex = ParameterCallIndex.ContainsCallIndexAttribute(methodType)
                ? methodType
                : NIType.Unset;
            if (!callIndex.IsUnset())
            {
                parameters = methodType.GetParameters().ToArray();
                var parameterCount = methodCall.Terminals.Count;
                if (parameters.Count() >= parameterCount)
                {
                    for (var i = 0; i < parameterCount; i++)
                    {
                        var callInt = ParameterCallIndex.GetCallIndex(callIndex, parameters[i]);
                        if (callInt < previousIndex)
                        {
                            needsSort = true;
                            break;
                        }

                        previousIndex = callInt;
                    }
                }
            }

            if (!needsSort)
            {
                return methodCall.Terminals;
            }

            // Sorts a copy, so methodCall.Terminals keeps its own order.
            var terminalList = new List<Terminal>(methodCall.Terminals);
            var compare = new CompareMethodCallTerminals(callIndex, parameters);
            terminalList.Sort(compare);
            return terminalList;
        }

        private sealed class CompareMethodCallTerminals : IComparer<Terminal>
        {
            private readonly NIType[] _parameters;
            private readonly NIType _callIndex;

            public CompareMethodCallTerminals(NIType callIndex, NIType[] parameters)
            {
                _parameters = parameters;
                _callIndex = callIndex;
            }

            /// <summary>
            /// Inputs always come before outputs. Within one direction, terminals are ordered by
            /// the call index of the parameter at each terminal's Index, so every Index must be a
            /// valid position in _parameters.
            /// </summary>
            public int Compare(Terminal item1, Terminal item2)
            {
                if (ReferenceEquals(item1, item2))
                {
                    return 0;
                }

                // Move all inputs before outputs
                if (item1.IsInput && item2.IsOutput)
                {
                    return -1;
                }
                else if (item1.IsOutput && item2.IsInput)
                {
                    return 1;
                }

                // For example, call indices 3 and 1 give 2, which puts item2 first.
                var result = ParameterCallIndex.GetCallIndex(_callIndex, _parameters[item1.Index])
                    - ParameterCallIndex.GetCallIndex(_callIndex, _parameters[item2.Index]);

                if (result != 0)
                {
                    return result;
                }
                else
                {
                    // Don't return 0 for SortedList.Add
                    return -1;
                }
            }
        }

        /// <summary>
        /// Merge Errors visitor
        /// </summary>
        /// <param name="mergeErrorsNode">The node to visit</param>
        protected override void VisitMergeErrorsNode(MergeErrorsNode mergeErrorsNode)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(mergeErrorsNode, JTMergeErrors);
            VIOutput.Append(",");
            // With two inputs and the first error-in chunk unwired, only the first input terminal
            // is written.
            if (mergeErrorsNode.InputTerminals.Count == 2 && !mergeErrorsNode.ErrorInChunks.FirstOrDefault().IsConnected)
            {
                AppendTerminals(mergeErrorsNode.InputTerminals.Take(1), mergeErrorsNode.OutputTerminals, false);
            }
            else
            {
                AppendTerminals(mergeErrorsNode);
            }
            AppendDownstreamNodes(mergeErrorsNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Debug Point visitor
        /// </summary>
        /// <param name="debugPoint">The node to visit</param>
        protected override void VisitDebugPoint(DebugPoint debugPoint)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(debugPoint, JTDebugPoint).Append(",");
            AppendPair(JNIsForDiagram, debugPoint.IsForDiagram);
            if (debugPoint.Terminals.Any())
            {
                VIOutput.Append(",");
                AppendTerminals(debugPoint);
            }
            AppendDownstreamNodes(debugPoint);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// VI Function (ie CIN) visitor
        /// </summary>
        /// <param name="methodCall">The node to visit</param>
        protected override void VisitMethodCall(MethodCall methodCall)
        {
            throw new InvalidOperationException("Should not reach non async version");
        }

        /// <summary>
        /// Writes the asmblyInfo array, with a trailing comma, only when some terminal has a .NET
        /// refnum type. Each assembly full name appears once, even when several terminals share it.
        /// </summary>
        private void AppendAssemblyInformationForNode(Node node)
        {
            IEnumerable<NIType> refnumTypes = node.Terminals.Where(x => DotNetNITypeHelper.IsDotNetRefnum(x.DataType)).Select(x => x.DataType);
            if (refnumTypes.Any())
            {
                VIOutput.Append(JNAssemblyInformation.Quote()).Append(":");
                VIOutput.Append("[");
                HashSet<string> assemblyFullNames = new HashSet<string>();
                bool needComma = false;
                foreach (var refnumType in refnumTypes)
                {
                    var assemblyFullName = DotNetTypeParseHelperDeprecated.GetAssemblyFullName(refnumType);
                    if (!assemblyFullNames.Contains(assemblyFullName))
                    {
                        assemblyFullNames.Add(assemblyFullName);
                        if (needComma)
                        {
                            VIOutput.Append(",");
                        }

                        VIOutput.Append(ObjectStart);
                        AppendPair(JNAssemblyFullName, JsonSerializationHelper.MakeStringLiteral(assemblyFullName));
                        VIOutput.Append(",");
                        AppendPair(JNAssemblyPath, QuoteAndEscape(DotNetTypeParseHelperDeprecated.GetAssemblyPath(refnumType)));
                        VIOutput.Append(ObjectEnd);
                        needComma = true;
                    }
                }
                VIOutput.Append("]");
                VIOutput.Append(",");
            }
        }

        /// <summary>
        /// Enums are replaced by their data type, and arrays of enums by arrays of that type with
        /// the same rank. The recursion also covers arrays of arrays. Non-enum types are returned
        /// unchanged.
        /// </summary>
        private static NIType GetTypeExpectedByRuntimeForDotNet(NIType currentType)
        {
            NIType typeExpectedByRuntime = currentType;

            if (currentType.IsEnumeration())
            {
                typeExpectedByRuntime = currentType.GetDataType();
            }

            if (currentType.IsArray())
            {
                // Array of enums, we need to recreate the updated array
                var currentElementType = currentType.GetElementType();
                var expectedElementType = GetTypeExpectedByRuntimeForDotNet(currentElementType);
                if (expectedElementType != currentElementType)
                {
                    typeExpectedByRuntime = expectedElementType.MakeArray(currentType.GetRank());
                }
            }

            return typeExpectedByRuntime;
        }

        /// <summary>
        /// VI Reference Function visitor (async visit)
        /// </summary>
        /// <param name="methodCall">The node to visit</param>
        protected override async Task VisitMethodCallAsync(MethodCall methodCall)
        {
            // The order of these checks decides the form. ActiveX and .NET methods become invoke
            // nodes even if they also pass the native check. Native methods come next, and
            // everything else becomes a sub-VI call.
            if (ShouldSerializeAsInvokeNode(methodCall))
            {
                SerializeAsInvokeNode(methodCall);
            }
            else if (ShouldSerializeAsNativeMethodCall(methodCall))
            {
                SerializeAsNativeMethodCall(methodCall);
            }
            else
            {
                await SerializeAsSubVI(methodCall);
            }
        }

        private void SerializeAsInvokeNode(MethodCall methodCall)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(methodCall, JTInvokeNode);
            VIOutput.Append(",");
            AppendPair(JNMethodCallName, methodCall.Overloads[methodCall.ResolvedOverload].GetUserDefinedName().Quote());
            VIOutput.Append(",");
            AppendPair(JNInvokeNodeRefnumType, TypeSerializer.BasicTypeFromNIType(methodCall.InstanceInTerminal.DataType, TypeInfo));
            VIOutput.Append(",");

            Func<NIType, NIType> terminalTransformation = _noTypeTransformation;
            if (methodCall.InstanceInTerminal.DataType.IsDotNetRefnum())
            {
                AppendAssemblyInformationForNode(methodCall);
                terminalTransformation = GetTypeExpectedByRuntimeForDotNet;
            }

            VIOutput.Append(JNMethodCallFixedTerminals.Quote()).Append(":");
            VIOutput.Append(ObjectStart);

            // The four fixed terminals are split by direction, with inputs under i and outputs
            // under o.
            var terminals = new List<Terminal>
                                {
                                    methodCall.InstanceInTerminal,
                                    methodCall.InstanceOutTerminal,
                                    methodCall.ErrorInputTerminal,
                                    methodCall.ErrorOutputTerminal
                                };
            AppendTerminals(terminals.Where(term => term.IsInput), terminals.Where(term => term.IsOutput), false, terminalTransformation);
            VIOutput.Append(ObjectEnd);
            VIOutput.Append(",");

            NIType resolvedOverload = methodCall.Overloads[methodCall.ResolvedOverload];
            var returnInfo = resolvedOverload.GetReturnType();
            var parameters = resolvedOverload.GetParameters();

            VIOutput.Append(JNMethodParameters.Quote()).Append(":");
            VIOutput.Append("[");

            // The return value always comes first in mthParams, so parameter k sits at array
            // position k + 1.
            this.AddParameterInfoToArray(methodCall, returnInfo, true);

            int numParams;
            {
                numParams = parameters.Count;

                for (var i = 0; i < numParams; i++)
                {
                    VIOutput.Append(",");
                    this.AddParameterInfoToArray(methodCall, parameters.ElementAt(i), false);
                }
            }

            VIOutput.Append("]");

            AppendDownstreamNodes(methodCall);
            VIOutput.Append(ObjectEnd);
        }

        private async Task SerializeAsSubVI(MethodCall methodCall)
        {
            var resolvedOverload = methodCall.Overloads[methodCall.ResolvedOverload];
            VIOutput.Append(ObjectStart);

            if (resolvedOverload.DoesNotImplementMocCompilerAttribute())
            {
                throw new NotImplementedException(methodCall.ToString());
            }

            AppendNodeTypeAndSourceId(methodCall, JTSubVI);

            // Calls with more than 512 terminals are refused before any key after t and S is
            // written.
            if (methodCall.Terminals.Count > NativeCompilerLibrary.MaxConnecterPaneTerminals)
            {
                throw new NotSupportedException("Sub-VI call can't have more than 512 terminals in NCG.");
            }

            VIOutput.Append(",");
            var targetName = methodCall.TargetName;
            var runtimeString = !resolvedOverload.DoesNotImplementMocCompilerAttribute()
                ? targetName
                    .EditorNameToRuntimeName(_targetName)
                    .DfirRootNameToRuntimeString()
                : resolvedOverload.GetName();

            AppendPair(JNMethodCallName, QuoteAndEscape(runtimeString)).Append(",");
            AppendPair(JNMethodCallShouldPreallocate, methodCall.GetShouldPreallocate()).Append(",");
            // The ddreserveclone key appears only when it is true; a missing key means false.
            if (DynamicDispatchCallShouldReserveCloneTag.GetShouldReserveClonePerDynamicCallsite(methodCall))
            {
                AppendPair(JNReserveCloneForStatelessCallee, true).Append(",");
            }

            var cptmSettings = await CptmMapping.GetConnectorPaneSettingsAsync(targetName, resolvedOverload);
            AppendPair(JNCPTMFlags, cptmSettings.Value).Append(",");
            var pattern = VIRefnumJsonSerializationHelpers.EncodeConnectorPaneSize(resolvedOverload.GetConnectorPaneHeight(), resolvedOverload.GetConnectorPaneWidth());
            AppendPair(JNCPTMPattern, pattern);
            VIOutput.Append(",");
            AppendPair(JNCallParentMethod, methodCall.IsCallParentMethod).Append(",");
            // pc is written only for call-parent-method nodes. It holds the base type of the
            // caller's declaring type.
            if (methodCall.IsCallParentMethod)
            {
                AppendPair(JNParentClassType, TypeSerializer.BasicTypeFromNIType(methodCall.DfirRoot.GetDeclaringType().GetBaseType(), TypeInfo)).Append(",");
            }

            // Adaptive in-placeness is requested only when the callee belongs to a named component
            // other than the caller's and the call has 28 terminals or fewer. A call within the
            // same component, or into an unnamed one, never sets it.
            bool shouldInplace = !string.IsNullOrEmpty(targetName.ComponentName)
                && targetName.ComponentName != methodCall.DfirRoot.Name.ComponentName
                && methodCall.Terminals.Count <= 28;
            AppendPair(JNAdaptiveInplacenessCall, shouldInplace).Append(",");

            // The thrall map is always written, as [] when the overload has none. Its names are
            // resolved through the overload's parameter positions.
            VIOutput.Append(JNVIThrallMap.Quote()).Append(":");
            VIOutput.Append("[");
            ThrallMap thrallMap = resolvedOverload.GetThrallMapAttribute();
            if (thrallMap != null)
            {
                var connectorPaneDataItemIdByName = CreateParameterConnectorPaneNameToDataItemIndexMap(resolvedOverload);
                AppendThrallMapEntries(thrallMap, connectorPaneDataItemIdByName);
            }

            VIOutput.Append("]")
                .Append(",")
                .Append(JNMethodCallTerminals.Quote()).Append(":");
            VIOutput.Append("[");
            // When ReorderTerminalsInPositionOrder sorts the terminals, they go out in call-index
            // order. Connector pane names and settings are then looked up by position in that new
            // order.
            var terminalListOrdered = ReorderTerminalsInPositionOrder(methodCall);
            await AppendMethodCallTerminals(terminalListOrdered, methodCall, resolvedOverload);
            VIOutput.Append("]");

            AppendDownstreamNodes(methodCall);

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Parameters without a terminal of the same name are skipped, and index counts only
        /// written entries. The fallback i is therefore the position among written terminals. For
        /// example, parameters a, b and c, where b has no terminal, give i 0 for a and 1 for c.
        /// </summary>
        private void AppendCallByReferenceTargetTerminals(CallByReferenceNode callByRefNode)
        {
            // VIRs are implemented as nodes so we first need to append all "pre" terminals to the node description
            var needComma = false;
            // we need to know the index of each parameter before it is extracted from the list
            var index = 0;
            foreach (var parameter in callByRefNode.MethodType.GetParameters())
            {
                // if we should not serialize the parameter then skip to the next one
                var name = parameter.GetUserDefinedName();
                var term = callByRefNode.GetTerminalByName(name);
                if (term == null)
                {
                    continue;
                }

                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                VIOutput.Append(ObjectStart);
                AppendPair(JNTerminalId, term.UniqueId).Append(",");
                AppendPair(JNTerminalName, name.Quote()).Append(",");
                AppendPair(JNSourceIdentifier, JsonSerializationHelper.MakeStringLiteral(term.SourceModelIdentifierString)).Append(",");
                var terminalType = term.DataType;
                AppendPair(JNTerminalType, TypeSerializer.BasicTypeFromNIType(terminalType, TypeInfo)).Append(",");
                AppendPair(JNMethodCallTerminalDirection, (int)term.Direction).Append(",");

                var ptabAttribute = parameter.TryGetAttributeValue(NativeDataLibrary.PtabAttributeName);
                string ptab = ptabAttribute.HasValue ? ptabAttribute.Value.Value.ToString() : VIRefnumJsonSerializationHelpers.GetPtabValue(parameter).ToString(CultureInfo.InvariantCulture);
                AppendPair(JNPTab, ptab);
                VIOutput.Append(",");

                // pos is written only when PT was computed; an explicit PTab attribute suppresses
                // it.
                if (!ptabAttribute.HasValue)
                {
                    // Don't append NGpos if the ptab value for this parameter has been serialized explicitly
                    AppendPair(JNNGPos, VIRefnumJsonSerializationHelpers.EncodeConnectorPanePositionValue(name)).Append(",");
                }

                var connectorPaneIndexAttribute = parameter.TryGetAttributeValue(NativeDataLibrary.IndexAttributeName);
                AppendPair(JNSubVITerminalConnectorPaneIndex, connectorPaneIndexAttribute.HasValue ? connectorPaneIndexAttribute.Value.Value.ToString() : index.ToString(CultureInfo.InvariantCulture));

                VIOutput.Append(ObjectEnd);

                index++;
            }
        }

        /// <summary>
        /// connectorPaneIndex counts the terminals already written and is the position used for the
        /// name and settings lookups. It advances only when the i key is written, so a terminal's
        /// lookups use the same number as its i value.
        /// </summary>
        private async Task AppendMethodCallTerminals(IEnumerable<Terminal> terminalListOrdered, MethodCall methodCall, NIType resolvedOverload)
        {
            var needComma = false;
            var connectorPaneIndex = 0;
            var index = 0;
            foreach (var terminal in terminalListOrdered)
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                VIOutput.Append(ObjectStart);
                AppendPair(JNTerminalId, terminal.UniqueId).Append(",");

                string parameterName = string.Empty;
                if (!methodCall.IsCalledByReference)
                {
                    parameterName = await CptmMapping.GetParameterNameAsync(methodCall.TargetName, resolvedOverload, connectorPaneIndex);
                }
                else
                {
                    // Calls made by reference take placeholder names param0, param1, ... in
                    // terminal order instead of querying the connector pane mapping.
                    parameterName = "param" + (index++).ToString(CultureInfo.InvariantCulture);
                }

                AppendPair(JNTerminalName, QuoteAndEscape(parameterName)).Append(",");
                AppendPair(JNSourceIdentifier, JsonSerializationHelper.MakeStringLiteral(terminal.SourceModelIdentifierString)).Append(",");
                NIType type;
                if (methodCall.IsCallParentMethod && terminal.Usage == TerminalUsage.StaticCallDefaultValue)
                {
                    // This is a hack. If we are serializing a call parent method, because of how it was implemented in LabVIEW, we need to fake it out
                    // so that the VI runtime can call it succesfully. We need to make the terminal an output with an exact type (not a variant) of the datatype
                    DataItem staticVarDataItem = methodCall.DfirRoot.DataItems.First(dataItem => dataItem.ConnectorPaneInputPassingRule == NIParameterPassingRule.AddressOnly);
                    type = staticVarDataItem.DataType;
                }
                else
                {
                    type = terminal.DataType;
                }

                AppendPair(JNTerminalType, TypeSerializer.BasicTypeFromNIType(type, TypeInfo)).Append(",");
                AppendPair(JNMethodCallTerminalDirection, (int)terminal.Direction).Append(",");
                if (!methodCall.IsCalledByReference)
                {
                    var parameterInfo = methodCall.GetParameterInfo(terminal);

                    // passingRule is the passing rule for the terminal's side: the output rule for
                    // outputs and the input rule for inputs. It drives both the settings lookup
                    // and the extra PTab bits.
                    var passingRule = terminal.IsOutput ? parameterInfo.GetOutputParameterPassingRule() : parameterInfo.GetInputParameterPassingRule();
                    var cptmSettings = await CptmMapping
                        .GetParameterSettingsAsync(methodCall.TargetName, resolvedOverload, connectorPaneIndex, terminal.IsOutput, passingRule);

                    // The passing-rule bits are ORed onto the connector pane settings rather than
                    // replacing them. For example, settings 1 with a Reference rule give 1 | 2048
                    // = 2049.
                    var ptab = cptmSettings;
                    ptab |= this.GetPTab(passingRule);

                    AppendPair(JNPTab, ptab);
                }
                else
                {
                    // Calls by reference write this fixed PTab value without consulting the
                    // mapping.
                    AppendPair(JNPTab, 512);
                }

                VIOutput.Append(",");
                AppendPair(JNNGPos, VIRefnumJsonSerializationHelpers.EncodeConnectorPanePositionValue(terminal.Name));

                if (!resolvedOverload.DoesNotImplementMocCompilerAttribute())
                {
                    VIOutput.Append(",");
                    AppendPair(JNSubVITerminalConnectorPaneIndex, connectorPaneIndex++);
                }

                VIOutput.Append(ObjectEnd);
            }
        }

        private static bool ShouldSerializeAsInvokeNode(MethodCall methodCall)
        {
            NIType resolvedOverload = methodCall.Overloads[methodCall.ResolvedOverload];
            return resolvedOverload.IsActiveXMethod() || MethodCall.IsDotNetMethodTypeHack(resolvedOverload);
        }

        private static bool ShouldSerializeAsNativeMethodCall(MethodCall methodCall)
        {
            return methodCall.Overloads[methodCall.ResolvedOverload].IsNativeMethodType();
        }

        /// <summary>
        /// VI Reference Function visitor (async visit)
        /// </summary>
        /// <param name="callByReferenceNode">The node to visit</param>
        protected override Task VisitCallByReferenceNodeAsync(CallByReferenceNode callByReferenceNode)
        {
            VIOutput.Append(ObjectStart);
            var resolvedOverload = callByReferenceNode.MethodType;
            AppendNodeTypeAndSourceId(callByReferenceNode, JTCallByReferenceNode);
            VIOutput.Append(",");
            AppendPair(JNCallByReferenceCallStyle, QuoteAndEscape(callByReferenceNode.CallByReferenceStyle.ToString()));
            VIOutput.Append(",");
            AppendPair(JNCallByReferenceLoadType, QuoteAndEscape(callByReferenceNode.CallByReferenceLoadType.ToString()));
            VIOutput.Append(",");
            AppendPair(JNCallByReferenceWaitNodeTimeoutInMilliseconds, callByReferenceNode.WaitOnAsynchronousTimeoutInMilliseconds);
            VIOutput.Append(",");

            // The first FixedTerminalCount terminals are written with names under i and o. The
            // rest are written into P by AppendCallByReferenceTargetTerminals.
            var fixedTerminals = callByReferenceNode.Terminals.Take(callByReferenceNode.FixedTerminalCount).ToArray();
            AppendTerminals(fixedTerminals.Where(t => t.IsInput), fixedTerminals.Where(t => t.IsOutput), true);
            VIOutput.Append(",");

            // Gathering and writing the Connector Pane Settings for Decorated VIs
            var cptmSettings = resolvedOverload.TryGetAttributeValue(NativeDataLibrary.FlagsAttributeName);
            // Attributes on the method type override the computed values. CF defaults to this
            // fixed value, and In is "1" exactly when the pattern came from an attribute.
            AppendPair(JNCPTMFlags,
                cptmSettings.HasValue ? cptmSettings.Value.Value.ToString() :
                512u.ToString(CultureInfo.InvariantCulture));
            VIOutput.Append(",");

            var pattern = resolvedOverload.TryGetAttributeValue(NativeDataLibrary.PatternAttributeName);
            if (pattern.HasValue)
            {
                AppendPair(JNIsInterop, "1");
                VIOutput.Append(",");
                AppendPair(JNCPTMPattern, pattern.Value.Value.ToString());
            }
            else
            {
                AppendPair(JNIsInterop, "0");
                VIOutput.Append(",");
                AppendPair(JNCPTMPattern, VIRefnumJsonSerializationHelpers.EncodeConnectorPaneSize(resolvedOverload.GetConnectorPaneHeight(), resolvedOverload.GetConnectorPaneWidth()));
            }
            VIOutput.Append(",");

            // Calculating "nE" is a little unintuitive because the CTPM pattern includes the "this" terminal, 
            // but the node serailization in DF Native's json.cpp does not. Thus, we use GetParameters() instead of GetConnectorPaneTypes()
            var numberOfElements = resolvedOverload.TryGetAttributeValue(NativeDataLibrary.NumberOfElementsName);
            AppendPair(JNCPTMNumberOfElements,
                numberOfElements.HasValue ? numberOfElements.Value.Value.ToString() :
                resolvedOverload.GetParameters().Count().ToString(CultureInfo.InvariantCulture));

            VIOutput.Append(",");
            // VIRs are implemented as nodes so we first need to serialize the nodes that will act as inputs/outputs
            // for the target VI.  
            VIOutput.Append(JNMethodCallTerminals.Quote()).Append(":");
            VIOutput.Append("[");
            AppendCallByReferenceTargetTerminals(callByReferenceNode);
            VIOutput.Append("]");
            AppendDownstreamNodes(callByReferenceNode);
            VIOutput.Append(ObjectEnd);

            return AsyncHelpers.CompletedTask;
        }

        /// <summary>
        /// Converts a passing rule to a parameter flag. If it is a return type,
        /// this method always assumes passing rule of output
        /// </summary>
        /// <param name="parameterType">The type of the parameter.</param>
        /// <param name="isReturnType">true if it is a return type.</param>
        /// <returns>Appropriate parameter flag</returns>
        private ParameterFlags ParamPassingRuleToParamFlag(NIType parameterType, bool isReturnType)
        {
            // A return type, and any type that is not a parameter, is treated as an output. A
            // parameter that is neither input-only nor output-only is in/out. The enum flag is
            // ORed onto any of these.
            ParameterFlags result;
            if (isReturnType)
            {
                result = ParameterFlags.ParameterOut;
            }
            else if (parameterType.IsInputOnlyParameter())
            {
                result = ParameterFlags.ParameterIn;
            }
            else if (parameterType.IsOutputOnlyParameter())
            {
                result = ParameterFlags.ParameterOut;
            }
            else if (parameterType.IsParameter())
            {
                result = ParameterFlags.ParameterInOut;
            }
            else
            {
                result = ParameterFlags.ParameterOut;
            }

            if (ShouldSetEnumParameterFlag(parameterType))
            {
                result |= ParameterFlags.ParameterIsEnumType;
            }

            return result;
        }

        /// <summary>
        /// This is also true for arrays of enums at any depth, such as an array of arrays of an
        /// enum.
        /// </summary>
        private static bool ShouldSetEnumParameterFlag(NIType parameterType)
        {
            bool isParam = parameterType.IsParameter();
            NIType parameterInnerType = parameterType;
            bool hasActiveEnumAttribute = parameterType.HasEnumTypeAttribute();
            if (isParam)
            {
                parameterInnerType = parameterType.GetDataType();
            }

            return hasActiveEnumAttribute ||
                   parameterInnerType.IsEnumeration() ||
                   (parameterInnerType.IsArray() && ShouldSetEnumParameterFlag(parameterInnerType.GetElementType()));
        }

        /// <summary>
        /// A parameter is optional when either of its passing rules is AddressArray. A return type
        /// that is not a parameter is never optional.
        /// </summary>
        private bool IsParameterOptional(NIType parameterType, bool isReturnType)
        {
            if (isReturnType && !parameterType.IsParameter())
            {
                return false;
            }

            return parameterType.GetInputParameterPassingRule() == NIParameterPassingRule.AddressArray
                   || parameterType.GetOutputParameterPassingRule() == NIParameterPassingRule.AddressArray;
        }

        private void AddParameterInfoToArray(MethodCall invokeNodeRef, NIType parameterType, bool isReturnType)
        {
            VIOutput.Append("{");

            NIType runtimeDataType = parameterType;
            // For .NET calls a return type is converted directly, while a parameter is first
            // unwrapped to its data type.
            if (invokeNodeRef.InstanceInTerminal.DataType.IsDotNetRefnum())
            {
                runtimeDataType = GetTypeExpectedByRuntimeForDotNet(isReturnType ? parameterType : parameterType.GetDataType());
            }

            AppendPair(JNParameterType, TypeSerializer.BasicTypeFromNIType(runtimeDataType, TypeInfo));
            VIOutput.Append(",");

            AppendPair(JNParameterFlag, (uint)ParamPassingRuleToParamFlag(parameterType, isReturnType));
            VIOutput.Append(",");

            AppendPair(JNIsOptionalParam, IsParameterOptional(parameterType, isReturnType));

            // Void types write no prmTrmInf. Otherwise the array holds zero, one or two entries,
            // depending on which terminals exist.
            if (!parameterType.IsVoid())
            {
                VIOutput.Append(",");

                TerminalInfo nullableTerminalInfo = invokeNodeRef.GetTerminalInfo(parameterType);

                VIOutput.Append(JNParamTerminalInfo.Quote()).Append(":");
                VIOutput.Append("[");
                if (nullableTerminalInfo.First != null)
                {
                    VIOutput.Append(ObjectStart);
                    AppendPair(JNTerminalId, nullableTerminalInfo.First.UniqueId);
                    VIOutput.Append(",");
                    AppendPair(JNSourceIdentifier, JsonSerializationHelper.MakeStringLiteral(nullableTerminalInfo.First.SourceModelIdentifierString));
                    VIOutput.Append(ObjectEnd);
                }

                if (nullableTerminalInfo.Second != null)
                {
                    if (nullableTerminalInfo.First != null)
                    {
                        VIOutput.Append(",");
                    }

                    VIOutput.Append(ObjectStart);
                    AppendPair(JNTerminalId, nullableTerminalInfo.Second.UniqueId);
                    VIOutput.Append(",");
                    AppendPair(JNSourceIdentifier, JsonSerializationHelper.MakeStringLiteral(nullableTerminalInfo.Second.SourceModelIdentifierString));
                    VIOutput.Append(ObjectEnd);
                }

                VIOutput.Append("]");
            }

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// VI Reference Node visitor (async visit)
        /// </summary>
        /// <param name="staticVIReferenceNode">The node to be visited</param>
        protected override async Task VisitStaticVIReferenceNodeAsync(StaticVIReferenceNode staticVIReferenceNode)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(staticVIReferenceNode, JTStaticVIReference);
            VIOutput.Append(",");
            AppendPair(JTStrictlyTyped, staticVIReferenceNode.StrictlyTypedVIReference);
            VIOutput.Append(",");
            AppendPair(JNStaticVIFileName, QuoteAndEscape(staticVIReferenceNode.RuntimeVIName));
            VIOutput.Append(",");

            // The thrall map, and further down the connector pane settings and terminals, are
            // written only for strictly typed references.
            if (staticVIReferenceNode.StrictlyTypedVIReference)
            {
                var connectorPaneType = staticVIReferenceNode.ReferencedVIConnectorPaneType;

                VIOutput.Append(JNVIThrallMap.Quote()).Append(":");
                VIOutput.Append("[");
                ThrallMap thrallMap = connectorPaneType.GetThrallMapAttribute();
                if (thrallMap != null)
                {
                    var connectorPaneDataItemIdByName = CreateParameterConnectorPaneNameToDataItemIndexMap(connectorPaneType);
                    AppendThrallMapEntries(thrallMap, connectorPaneDataItemIdByName);
                }

                VIOutput.Append("]")
                    .Append(",");
            }

            AppendTerminals(staticVIReferenceNode.Terminals.Where(t => t.IsInput), staticVIReferenceNode.Terminals.Where(t => t.IsOutput), true);

            if (staticVIReferenceNode.StrictlyTypedVIReference)
            {
                VIOutput.Append(",");
                await this.SerializeConnectorPaneSettingsAsync(staticVIReferenceNode);
            }

            AppendDownstreamNodes(staticVIReferenceNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Serializes the ConnectorPane object currently bound to the StaticVIReferenceNode.
        /// </summary>
        /// <param name="staticVIReferenceNode">The node for which to serializer it's CPTM object</param>
        private async Task SerializeConnectorPaneSettingsAsync(StaticVIReferenceNode staticVIReferenceNode)
        {
            var connectorPaneType = staticVIReferenceNode.ReferencedVIConnectorPaneType;

            var cptmSettings = await CptmMapping.GetConnectorPaneSettingsAsync(staticVIReferenceNode.FullTargetName, connectorPaneType);
            AppendPair(JNCPTMFlags, cptmSettings.Value);
            VIOutput.Append(",");
            AppendPair(JNCPTMPattern, VIRefnumJsonSerializationHelpers.EncodeConnectorPaneSize(connectorPaneType.GetConnectorPaneHeight(), connectorPaneType.GetConnectorPaneWidth()));
            VIOutput.Append(",");

            // Connector Pane Terminals
            VIOutput.Append(JNMethodCallTerminals.Quote()).Append(":");
            VIOutput.Append("[");
            await this.SerializeConnectorPaneParametersAsync(staticVIReferenceNode, connectorPaneType);
            VIOutput.Append("]");
        }

        /// <summary>
        /// Serializes the terminals of a StaticVIReferenceNode.
        /// </summary>
        /// <param name="staticVIReferenceNode">The node for which to serializer it's parameter ConnectorPane objects</param>
        /// <param name="connectorPaneType">The ConnectorPane type corresponding to which inputs of the StaticVIReferenceNode represent a connectorpane.</param>
        private async Task SerializeConnectorPaneParametersAsync(StaticVIReferenceNode staticVIReferenceNode, NIType connectorPaneType)
        {
            // Entries follow the referenced connector pane's parameter order. connectorPaneIndex
            // is the position used for both the name lookup and the settings lookup.
            var connectorPaneIndex = 0;
            var needComma = false;
            foreach (var parameter in connectorPaneType.GetParameters())
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                string parameterName = await CptmMapping.GetParameterNameAsync(staticVIReferenceNode.FullTargetName, staticVIReferenceNode.ReferencedVIConnectorPaneType, connectorPaneIndex);

                VIOutput.Append(ObjectStart);
                AppendPair(JNTerminalName, parameterName.Quote());
                VIOutput.Append(",");
                AppendPair(JNTerminalType, TypeSerializer.BasicTypeFromNIType(parameter.GetDataType(), TypeInfo));
                VIOutput.Append(",");

                bool isOutput = parameter.GetInputParameterPassingRule().Equals(NIParameterPassingRule.Value);

                var cptmSettings = await CptmMapping
                    .GetParameterSettingsAsync(staticVIReferenceNode.FullTargetName, staticVIReferenceNode.ReferencedVIConnectorPaneType, connectorPaneIndex, isOutput, parameter.GetOutputParameterPassingRule());

                var ptab = cptmSettings;
                ptab |= isOutput ? GetPTab(parameter.GetOutputParameterPassingRule()) : GetPTab(parameter.GetInputParameterPassingRule());
                AppendPair(JNPTab, ptab);
                VIOutput.Append(",");
                AppendPair(JNNGPos, VIRefnumJsonSerializationHelpers.EncodeConnectorPanePositionValue(parameter.GetName()));
                VIOutput.Append(ObjectEnd);

                connectorPaneIndex++;
            }
        }

        /// <summary>
        /// Maps a passing rule to the PTab bits that are ORed onto the connector pane settings.
        /// Rules other than the three listed add no bits and return 0.
        /// </summary>
        private uint GetPTab(NIParameterPassingRule passingRule)
        {
            uint result = 0u;
            switch (passingRule)
            {
                case NIParameterPassingRule.Reference:
                    result |= 2048u;
                    break;
                case NIParameterPassingRule.ForcedDataValue:
                    result |= 4096u;
                    break;
                case NIParameterPassingRule.AddressOnly:
                    result |= 32768u;
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Register Event Callback Class Node visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitRegisterEventCallback(RegisterEventCallbackNode node)
        {
            // Chunks are read by position from RegisterEventCallbackChunkInfoList, which must hold
            // at least NumberOfChunks entries. A comma follows every chunk except the last.
            int numOfChunks = node.NumberOfChunks;

            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(node, JTRegisterEventCallBackNode).Append(",");
            VIOutput.Append(JTRegisterEventCallbackNodeChunkData.Quote()).Append(":");
            VIOutput.Append("[");
            for (int i = 0; i < numOfChunks; ++i)
            {
                var info = node.RegisterEventCallbackChunkInfoList.ElementAt(i);
                var selectedEvent = info.SelectedEvent;
                var lockPanelUntilHandlerFinish = info.LockPanelUntilHandlerFinish;

                VIOutput.Append(ObjectStart);
                AppendPair(JTRegisterEventCallbackNodeEventName, (selectedEvent.GetUserDefinedName()).Quote()).Append(",");
                AppendPair(JTRegisterEventCallbackNodeEventCode, RefnumAttributes.GetRefnumEventCode(selectedEvent)).Append(",");
                AppendPair(JTRegisterEventCallbackNodeLockPanel, lockPanelUntilHandlerFinish).Append(",");
                AppendPair(JTRegisterEventCallbackRefnumType, TypeSerializer.BasicTypeFromNIType(node.GetEventSourceRefTerminalDataType(i), TypeInfo));
                VIOutput.Append(ObjectEnd);

                if (i != numOfChunks - 1)
                {
                    VIOutput.Append(",");
                }
            }

            VIOutput.Append("]").Append(",");
            AppendTerminals(node);
            AppendDownstreamNodes(node);
            VIOutput.Append(ObjectEnd);
        }

        #region IPlugin Node Handling
        /// <summary>
        /// Node visitor
        /// </summary>
        /// <param name="node">The node to visit</param>
        protected override void VisitNode(Node node)
        {
            throw new NotImplementedException($"This method should never be called for {node}");
        }

        /// <summary>
        /// PluginNode visitor
        /// </summary>
        /// <param name="pluginNode">The node to visit</param>
        protected override void VisitPluginNodeObsolete(PluginNodeObsolete pluginNode)
        {
            throw new NotImplementedException($"This method should never be called for {pluginNode}");
        }

        /// <summary>
        /// Can be used by different plugins to serialize LegacyBase.
        /// </summary>
        /// <param name="legacyBase">LegacyBase to visit</param>
        public void VisitLegacyBase(LegacyBase legacyBase)
        {
            throw new NotImplementedException($"This method should never be called for {legacyBase}");
        }
        #endregion

        /// <summary>
        /// Primitive visitor
        /// </summary>
        /// <param name="primitive">The node to visit</param>
        protected override void VisitPrimitive(Primitive primitive)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(primitive, JTPrimitive).Append(",");

            if (Debug)
            {
                AppendComment(primitive.ToString().Substring(33), true);
            }

            AppendPair(JNPrimitiveId, primitive.ResourceId).Append(",");

            if (_attributeTokenOverrides != null)
            {
                SerializeOverrideAttributes(primitive);
            }

            var hasCompareAggregatesPropertyNode = primitive as IHasCompareAggregatesProperty;
            var hasIncludeHighPropertyNode = primitive as IHasIncludeHighProperty;
            var hasIncludeLowPropertyNode = primitive as IHasIncludeLowProperty;

            // Include high and include low are written only inside the compare-aggregates object.
            // A primitive that has them without CompareAggregates writes neither.
            if (hasCompareAggregatesPropertyNode != null)
            {
                VIOutput.Append(JNAttributes.Quote()).Append(":").Append(ObjectStart);
                AppendPair(JNCompareAggregates, hasCompareAggregatesPropertyNode.CompareAggregates);
                if (hasIncludeHighPropertyNode != null)
                {
                    VIOutput.Append(",");
                    AppendPair(JNIncludeHigh, hasIncludeHighPropertyNode.IncludeHigh);
                }

                if (hasIncludeLowPropertyNode != null)
                {
                    VIOutput.Append(",");
                    AppendPair(JNIncludeLow, hasIncludeLowPropertyNode.IncludeLow);
                }

                VIOutput.Append(ObjectEnd).Append(",");
            }

            var hasSignExtensionPropertyNode = primitive as IHasSignExtensionProperty;
            if (hasSignExtensionPropertyNode != null)
            {
                VIOutput.Append(JNAttributes.Quote()).Append(":").Append(ObjectStart);
                AppendPair(JNSignExtensionMode, hasSignExtensionPropertyNode.SignExtension);
                VIOutput.Append(ObjectEnd).Append(",");
            }

            var hasRegularExpressionPropertyNode = primitive as IHasRegularExpressionProperty;
            if (hasRegularExpressionPropertyNode != null)
            {
                VIOutput.Append(JNAttributes.Quote()).Append(":").Append(ObjectStart);
                AppendPair(JNRegularExpression, hasRegularExpressionPropertyNode.IsRegularExpression);
                VIOutput.Append(ObjectEnd).Append(",");
            }

            // Coercion is special, as it inherently has a mismatch between the FormalParameterTerminal and NodeInputTerminal under the hood,
            // and serialize to two terminals of different types. This is currently being patched up on the fly, serializing the output terminal's
            // type in the place of the input terminal, with the idea that this will be patched up after deserialization. Normally we are not allowed
            // to change the inputs/output types of terminals like this, but since it is an opaque resource ID the runtime doesn't need to know the difference
            // in this case.
            
            if (primitive is CoerceToTypePrimitive)
            {
                var typeTemp = primitive.Terminals[0].DataType;
                primitive.Terminals[0].DataType = primitive.Terminals[1].DataType;
                AppendTerminals(primitive);
                primitive.Terminals[0].DataType = typeTemp;
            }
            else
            {
                AppendTerminals(primitive);
            }

            AppendDownstreamNodes(primitive);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Writes w and W for the node's single overridden terminal. Each is followed by a comma
        /// because the terminal list always comes next. A node with no overridden terminal writes
        /// nothing; one with more than one throws.
        /// </summary>
        private void SerializeOverrideAttributes(Node node)
        {
            var attrs = node.Terminals.Select(terminal => _attributeTokenOverrides[terminal]).Where(attribute => attribute.IsOverridden).ToList();

            if (attrs.Count > 1)
            {
                throw new NotSupportedException("We only support primitives with 1 overridden terminal");
            }

            if (attrs.Count != 1)
            {
                return;
            }

            var attr = attrs.First();

            if (!attr.IsOverridden)
            {
                return;
            }

            QuantizationMode realQm = attr.WordLengthReductionMode.QuantizationMode;
            OverflowMode realOm = attr.WordLengthReductionMode.OverflowMode;

            // Default and variable quantization are written as Complement, and default overflow is
            // written as HardClip, so the runtime always receives a concrete mode.
            if (realQm == QuantizationMode.Default || realQm == QuantizationMode.VariableMode)
            {
                realQm = QuantizationMode.Complement; // time to serialize as a concrete mode
            }

            if (realOm == OverflowMode.Default)
            {
                realOm = OverflowMode.HardClip;
            }

            AppendPair(JNWlrModeOverflow, (int)realOm).Append(",");
            AppendPair(JNWlrModeQuantization, (int)realQm).Append(",");
        }

        private void SerializeAsNativeMethodCall(MethodCall methodCall)
        {
            var resolvedOverload = methodCall.Overloads[methodCall.ResolvedOverload];
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(methodCall, JTCallLibrary).Append(",");

            // When the path is not given on the diagram, the library path is written here. A
            // relative path is combined with the library root when one exists; the name "LabVIEW"
            // and rooted paths are kept as they are.
            if (!resolvedOverload.GetSpecifyPathOnDiagram())
            {
                var libraryPathString = resolvedOverload.GetLibraryPathWithWildcardsResolved();
                if (libraryPathString != "LabVIEW" &&
                    !LongPath.IsPathRooted(libraryPathString) &&
                    LibraryRootPathHelper.GetRootPath(methodCall) != null)
                {
                    libraryPathString = LongPath.Combine(LibraryRootPathHelper.GetRootPath(methodCall), libraryPathString);
                }

                AppendPair(JNLibraryPath, QuoteAndEscape(libraryPathString)).Append(",");
            }

            AppendPair(JNReserveCallback, QuoteAndEscape(resolvedOverload.GetReserveCallbackMethodName())).Append(",");
            AppendPair(JNUnreserveCallback, QuoteAndEscape(resolvedOverload.GetUnreserveCallbackMethodName())).Append(",");
            AppendPair(JNAbortCallback, QuoteAndEscape(resolvedOverload.GetAbortCallbackMethodName())).Append(",");
            AppendPair(JNCallingConvention, (int)resolvedOverload.GetNativeCallingConvention()).Append(",");
            AppendPair(JNErrorCheckingLevel, (int)resolvedOverload.GetErrorCheckingLevel()).Append(",");
            AppendPair(JNStringEncoding, (int)resolvedOverload.GetStringEncoding());

            // nui is present only for the user-interface-thread restriction; with any other
            // restriction the key is left out.
            if (resolvedOverload.GetThreadingRestriction() == NativeMethodThreadingRestriction.UserInterfaceThread)
            {
                VIOutput.Append(",");
                AppendPair(JNUseNonUIThread, true);
            }

            VIOutput.Append(",");
            AppendPair(JNMethodCallName, resolvedOverload.GetName().Quote()).Append(",");

            // Method call was serialized to multiple smaller nodes, one call node per value terminal,
            // which will be later merged in the editor. exec, cleanup, and error terminals are compatible one to many,
            // but value terminals aren't so they need to be serialized independently.
            VIOutput.Append(JNMethodCallFixedTerminals.Quote()).Append(":");
            VIOutput.Append(ObjectStart);
            var fixedTerminals = methodCall.Terminals.Take(methodCall.FixedTerminals).ToArray();
            AppendTerminals(fixedTerminals.Where(t => t.IsInput), fixedTerminals.Where(t => t.IsOutput), false);
            VIOutput.Append(ObjectEnd);
            VIOutput.Append(",");
            VIOutput.Append(JNMethodCallTerminals.Quote()).Append(":");
            VIOutput.Append("[");
            // The return type's entry always comes first, followed by one entry per parameter in
            // declaration order.
            AppendParameter(methodCall, resolvedOverload.GetReturnType());
            foreach (var p in resolvedOverload.GetParameters())
            {
                VIOutput.Append(",");
                AppendParameter(methodCall, p);
            }

            VIOutput.Append("]");
            AppendDownstreamNodes(methodCall);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// The field order here fixes a waveform's deep indices: t0, dt, Y, error and attributes
        /// are positions 0 to 4. A path must use these exact names, so renaming JNWaveformT0,
        /// JNWaveformDt or JNWaveformY changes which names resolve.
        /// </summary>
        private static NIType GetWaveformClusterForDeepIndex(NIType dataType)
        {
            var clusterBuilder = PFTypes.Factory.DefineCluster();
            clusterBuilder.DefineField(PFTypes.Timestamp, JNWaveformT0);
            clusterBuilder.DefineField(PFTypes.Double, JNWaveformDt);
            if (dataType.IsDigitalWaveform())
            {
                clusterBuilder.DefineField(PFTypes.DigitalTable, JNWaveformY);
            }
            else
            {
                clusterBuilder.DefineField(PFTypes.Factory.Double.MakeArray(), JNWaveformY);
            }

            clusterBuilder.DefineField(PFTypes.Error, "error");
            clusterBuilder.DefineField(PFTypes.Variant, "attributes");

            return clusterBuilder.CreateType();
        }
        /// <summary>
        /// "transitions" and JTData ("data") are the names a path must use to reach a digital
        /// table's fields. Changing JTData also renames this field.
        /// </summary>
        private static NIType GetDigitalTableClusterForDeepIndex()
        {
            var clusterBuilder = PFTypes.Factory.DefineCluster();
            clusterBuilder.DefineField(PFTypes.Factory.UInt32.MakeArray(), "transitions");
            clusterBuilder.DefineField(PFTypes.Factory.UInt8.MakeArray(2), JTData);
            return clusterBuilder.CreateType();
        }

        /// <summary>
        /// This function walks a pseudocluster (could be a cluster, refnum, bundle, etc) and computes the deep index number.
        /// </summary>
        /// <param name="dataType">Datatype of the pseudocluster</param>
        /// <param name="path">The path of elements to traverse</param>
        /// <returns>Computed deep index</returns>
        internal static int GetDeepIndex(NIType dataType, IEnumerable<string> path)
        {
            return GetDeepIndexRecursive(dataType, path, true);
        }

        /// <summary>
        /// The returned positions count from the first field, so each is one less than the number
        /// in the layout below. Take a top-level cluster with fields Item1, Cluster{Item1, Item2}
        /// and Item3. Path ["Item1"] gives 0. Path ["Cluster", "Item2"] gives 1 + 1 + 1 = 3. Path
        /// ["Item3"] gives (1 + 0) + (1 + 2) = 4. With a null or empty path, the result is the
        /// number of nested slots the type occupies, which is 2 for the inner cluster there.
        /// </summary>
        private static int GetDeepIndexRecursive(NIType dataType, IEnumerable<string> path, bool isTopLevel)
        {
            // This function recurses like this.  Index 0 is always the item itself.
            // E.g.
            // 0 Cluster
            // 1 -- Item1
            // 2 -- Cluster
            // 3 ---- Item1
            // 4 ---- Item2
            // 5 -- Item3

            // A cluster is unwrapped if:
            // - It is not the top level datatype. (For example, if we have an array of any other clusters, we don't unwrap that outer array.
            // - It is a waveform -- it is a "pseudocluster" -- 5 fields in it that do not actually exist as wires.
            // - It is a timestamp.  Index 0 -> Seconds, Index 1 -> OIS2
            if (dataType.IsWaveform())
            {
                dataType = GetWaveformClusterForDeepIndex(dataType);
            }
            else if (dataType.IsDigitalTable())
            {
                dataType = GetDigitalTableClusterForDeepIndex();
            }
            else if ((dataType.IsCluster() || dataType.IsUserDefinedClass()))
            {
                // This is to account for the case when a gobject child contains other gobjects. Since this has GetMethodCall shuffle it around, it makes
                // no sense to do a deep index call on it
                if (dataType.IsOrDerivesFromGObject() && !isTopLevel)
                {
                    return 0;
                }
            }
            else
            {
                // A timestamp field below the top level therefore pushes the index of every later
                // sibling up by 1 + 4 = 5.
                if (dataType.IsTimestamp())
                {
                    return 4; // 0 hr, 1 min, 2 sec, 3 weird endian, 4 fract sec, 5 ois2.
                }

                return 0; // never unwrapped if not a cluster/waveform/timestamp.
            }

            // Now recurse up to what we need
            var idx = 0;
            // Only the first path element is matched at this level; the rest of the path is passed
            // down through Skip(1).
            var hasNext = path != null && path.Any();
            var name = hasNext ? path.FirstOrDefault() : string.Empty;

            // Each field that is not on the path adds 1 for itself plus every slot nested inside
            // it. Fields are walked in declaration order, so reordering a cluster's fields changes
            // every later index.
            foreach (var field in dataType.GetFields())
            {
                var fieldDataType = field.GetDataType();
                if (hasNext && field.GetName() == name)
                {
                    var nextPath = path.Skip(1);
                    if (nextPath.Any())
                    {
                        // Recurse one deeper. (5 = 1 + 4)
                        return 1 + idx + GetDeepIndexRecursive(fieldDataType, nextPath, false);
                    }

                    // Hard break when we're at the final index we're trying to find.
                    return idx;
                }

                // Not on the path, just recurse and increment.
                idx += 1 + GetDeepIndexRecursive(fieldDataType, null, false);
            }

            // A path element that names no field throws, instead of returning a position past the
            // end.
            if (hasNext)
            {
                throw new InvalidOperationException("Element not found in cluster: " + name);
            }

            return idx;
        }

        /// <summary>
        /// This method knows how to write property node items for both get/set/property nodes inside bundle/unbundle.
        /// </summary>
        /// <param name="propertyNode"></param>
        /// <param name="propertyNodeType"></param>
        private void WritePropertyNodeItems(IPropertyNode propertyNode, PropertyNodeType propertyNodeType)
        {
            switch (propertyNodeType)
            {
                case PropertyNodeType.BundleOrUnbundle:
                {
                    var propertyPaths = propertyNode.PropertyItems.Select((item) => item.Property.Path);
                    this.WriteBundleNodeItems(propertyNode.InstanceDataType, propertyPaths);

                    break;
                }

                case PropertyNodeType.PropertyAccessor:
                {
                    this.WriteAccessorPropertyNodeItems(propertyNode);

                    break;
                }

                default:
                    throw new InvalidOperationException("Unsupported property node type");
            }
        }

        private void WriteAccessorPropertyNodeItems(IPropertyNode propertyNode)
        {
            using (var propArray = JSONArrayHelper.StartArray(VIOutput, JNPropertyItems))
            {
                // write the property items to the json
                foreach (var item in propertyNode.PropertyItems)
                {
                    propArray.StartElement();
                    VIOutput.Append(ObjectStart);
                    VIOutput.Append(JNPropertyItemName.Quote())
                            .Append(":");
                    var path = string.Join(",", item.Property.Path.MemberNames);
                    VIOutput.Append((path.Quote()));
                    VIOutput.Append(",");
                    VIOutput.Append(JNPropertyItemDirection.Quote()).Append(":");
                    VIOutput.Append((int)item.Terminal.Direction);
                    VIOutput.Append(",");
                    VIOutput.Append(JNPropertyItemDataType.Quote())
                            .Append(":");
                    if (propertyNode.InstanceDataType.IsDotNetRefnum())
                    {
                        var dataType = GetTypeExpectedByRuntimeForDotNet(item.Terminal.DataType);
                        VIOutput.Append(TypeSerializer.BasicTypeFromNIType(dataType, TypeInfo));
                    }
                    else
                    {
                        VIOutput.Append(TypeSerializer.BasicTypeFromNIType(item.Terminal.DataType, TypeInfo));
                    }

                    VIOutput.Append(ObjectEnd);
                }
            }
        }

        private void WriteBundleNodeItems(NIType instanceDataType, IEnumerable<PropertyPath> itemPaths)
        {
            // write the property items to the json
            using (var propArray = JSONArrayHelper.StartArray(VIOutput, JNPropertyItems))
            {

                foreach (var path in itemPaths)
                {
                    propArray.StartElement();
                    var deepIndex = JSONSerializer.GetDeepIndex(instanceDataType, path.Select(e => e.MemberName));
                    VIOutput.Append(deepIndex);
                }
            }
        }

        private void WriteSpecialPropertyNodeTerminals<TPropertyNode>(
            TPropertyNode propertyNode, PropertyNodeType propertyNodeType)
            where TPropertyNode : Node, IPropertyNode
        {
            switch (propertyNodeType)
            {
                case PropertyNodeType.BundleOrUnbundle:
                    {
                        // The terminal at index 2 is the first property item terminal;
                        // VisitPropertyNode asserts this offset. If that terminal is an input, the
                        // node sets fields; otherwise it gets them.
                        bool propertiesAreWritten = propertyNode.Terminals[2].Direction == Direction.Input;

                        AppendNodeTypeAndSourceId(propertyNode, propertiesAreWritten ? JTSetProperty : JTGetProperty);
                        VIOutput.Append(",");
                        if (propertiesAreWritten)
                        {
                            AppendTerminals(propertyNode);
                        }
                        else
                        {
                            AppendTerminals(JNTerminalInput, propertyNode.InputTerminals);
                            VIOutput.Append(",");

                            // Skip output terminal 0 which is the unbundled cluster inside a 'get'
                            AppendTerminals(JNTerminalOutput, propertyNode.OutputTerminals.Skip(1));
                        }

                        break;
                    }

                case PropertyNodeType.PropertyAccessor:
                    {
                        AppendNodeTypeAndSourceId(propertyNode, JTRefnumProperty).Append(",");
                        
                        AppendPair(JNPropertyNodeName, JsonSerializationHelper.Quote(propertyNode.InstanceDataType.GetName()));
                        VIOutput.Append(",");

                        Func<NIType, NIType> terminalTransformation = _noTypeTransformation;
                        if (propertyNode.InstanceInTerminal.DataType.IsDotNetRefnum())
                        {
                            AppendAssemblyInformationForNode(propertyNode);
                            terminalTransformation = GetTypeExpectedByRuntimeForDotNet;
                        }

                        AppendTerminals(propertyNode, false, terminalTransformation);
                        break;
                    }

                default:
                    throw new InvalidOperationException("Unsupported property node type");
            }
        }

        private enum PropertyNodeType
        {
            BundleOrUnbundle,
            PropertyAccessor
        }

        /// <summary>
        /// Writes a JSON array into a buffer, closing it when disposed.
        /// </summary>
        private class JSONArrayHelper : Disposable
        {
            private readonly Utf8StringBuilder _buffer;
            private bool _needsComma;

            private JSONArrayHelper(Utf8StringBuilder buffer)
            {
                _buffer = buffer;
            }

            /// <summary>
            /// Starts a named array in the buffer.
            /// </summary>
            /// <param name="buffer">The buffer to write into</param>
            /// <param name="name">The name of the array</param>
            /// <returns>The helper that closes the array when disposed</returns>
            public static JSONArrayHelper StartArray(Utf8StringBuilder buffer, string name)
            {
                var arrayHelper = new JSONArrayHelper(buffer);
                arrayHelper.StartArray(name);
                return arrayHelper;
            }

            private void StartArray(string name)
            {
                _buffer.Append(name.Quote()).Append(":").Append("[");
            }

            /// <summary>
            /// Must be called before each element is written.
            /// </summary>
            public void StartElement()
            {
                // Writes the comma before every element after the first; the caller writes the
                // element itself. Calling this after the array is closed throws.
                ThrowIfDisposed();
                if (_needsComma)
                {
                    _buffer.Append(",");
                }

                _needsComma = true;
            }

            /// <summary>
            /// Disposing closes the array, so the helper belongs in a using block that ends after
            /// the last element.
            /// </summary>
            protected override void DisposeManagedResources()
            {
                _buffer.Append("]");
            }
        }

        /// <summary>
        /// Property Node visitor
        /// </summary>
        /// <param name="propertyNode">The node to visit</param>
        protected override void VisitPropertyNode(PropertyNode propertyNode)
        {
            var dataType = propertyNode.InstanceDataType;
            var propNodeType = PropertyNodeType.BundleOrUnbundle;
            // .NET, ActiveX and VI refnums take the accessor path, while clusters, waveforms and
            // digital tables take the bundle path. Any other type is asserted and then still
            // written with the bundle path.
            if (dataType.IsDotNetRefnum() || dataType.IsActiveXRefnum() || dataType.IsVIRefnum())
            {
                propNodeType = PropertyNodeType.PropertyAccessor;
            }
            else if (dataType.IsCluster() || dataType.IsWaveform() || dataType.IsDigitalTable())
            {
                propNodeType = PropertyNodeType.BundleOrUnbundle;
                Log.Assert(2936950213u, propertyNode.PropertyItemsTerminalOffset == 2, "make sure build/get waveform/cluster still works");
                Log.Assert(47128361u, !propertyNode.HasErrorTerminals, "does not yet support error terminals");
                Log.Assert(4134528122u, !propertyNode.HasSubItemTerminal, "does not support sub-item terminal");
            }
            else
            {
                Log.Assert(3184582231u, false, "Only supporting waveforms/clusters/.NET types/ActiveX refnums/ VI refnums.");
            }

            VIOutput.Append(ObjectStart);
            this.WriteSpecialPropertyNodeTerminals(propertyNode, propNodeType);
            VIOutput.Append(",");

            this.WritePropertyNodeItems(propertyNode, propNodeType);

            AppendDownstreamNodes(propertyNode);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Reshape Array visitor
        /// </summary>
        /// <param name="reshapeArrayNode">The node to visit</param>
        protected override void VisitReshapeArrayNode(ReshapeArrayNode reshapeArrayNode)
        {
            AppendSimpleNode(reshapeArrayNode, JTReshapeArray);
        }

        /// <summary>
        /// Replace Array Subset visitor
        /// </summary>
        /// <param name="replaceArraySubsetNode">The node to visit</param>
        protected override void VisitReplaceArraySubsetNode(ReplaceArraySubsetNode replaceArraySubsetNode)
        {
            VIOutput.Append(ObjectStart);

            // need to specify that only a simple index is supported
            AppendNodeTypeAndSourceId(replaceArraySubsetNode, JTReplaceArraySubset).Append(",");
            VIOutput.Append(JNAttributes.Quote()).Append(":");
            VIOutput.Append(ObjectStart);
            AppendPair(JNMatrixDiagonal, "false");
            VIOutput.Append(",");
            AppendPair(JNMatrixElements, "false");
            VIOutput.Append(ObjectEnd); // inner object end

            VIOutput.Append(",");
            // Inputs are ordered with the array first, then, for each chunk, its index terminals
            // by dimension followed by its element. For example, two chunks in two dimensions give
            // array, i00, i01, e0, i10, i11, e1.
            var inputs = new List<Terminal>(1 + (replaceArraySubsetNode.NumberOfChunks * 2)) { replaceArraySubsetNode.ArrayInTerminal };
            for (var i = 0; i < replaceArraySubsetNode.NumberOfChunks; i++)
            {
                for (var j = 0; j < replaceArraySubsetNode.NumberOfDimensions; j++)
                {
                    inputs.Add(replaceArraySubsetNode.GetIndexTerminal(i, j));
                }

                inputs.Add(replaceArraySubsetNode.GetElementTerminal(i));
            }

            var outputs = replaceArraySubsetNode.OutputTerminals;
            AppendTerminals(JNTerminalInput, inputs).Append(",");
            AppendTerminals(JNTerminalOutput, outputs);
            AppendDownstreamNodes(replaceArraySubsetNode);

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Right Shift Register visitor
        /// </summary>
        /// <param name="rightShiftRegister">The node to visit</param>
        protected override void VisitRightShiftRegister(RightShiftRegister rightShiftRegister)
        {
            // The left register is written inside its right register's object, under l and before
            // r. VisitLeftShiftRegister writes nothing.
            VIOutput.Append(ObjectStart);
            AppendNodeType(JTShiftRegister);
            VIOutput.Append(",");
            VIOutput.Append(JNLeftShiftRegister.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(rightShiftRegister.AssociatedLeftShiftRegister).Append(",");
            AppendTerminals(rightShiftRegister.AssociatedLeftShiftRegister);
            VIOutput.Append(ObjectEnd).Append(",");
            VIOutput.Append(JNRightShiftRegister.Quote()).Append(":").Append(ObjectStart);
            AppendNodeSourceId(rightShiftRegister).Append(",");
            AppendTerminals(rightShiftRegister);
            VIOutput.Append(ObjectEnd).Append(ObjectEnd);
        }

        /// <summary>
        /// Scan From String visitor
        /// </summary>
        /// <param name="scanFromStringNode">The node to visit</param>
        protected override void VisitScanFromStringNode(ScanFromStringNode scanFromStringNode)
        {
            AppendSimpleNode(scanFromStringNode, JTScanFromString);
        }

        /// <summary>
        /// Structure visitor (block visit)
        /// </summary>
        /// <param name="structure">The node to visit</param>
        /// <remarks>
        /// We want to emit nodes separately from wires and there apparently is no pretty way to enforce that ordering.
        /// </remarks>
        protected override void VisitStructure(Structure structure)
        {
            throw new InvalidOperationException("Should not reach non async version");
        }

        /// <summary>
        /// Structure visitor (async visit)
        /// </summary>
        /// <param name="structure">The node to visit</param>
        /// <remarks>
        /// We want to emit nodes separately from wires and there apparently is no pretty way to enforce that ordering.
        /// </remarks>
        protected override async Task VisitStructureAsync(Structure structure)
        {
            // Writes the D array of all diagrams, then the B array of border nodes, then any
            // ordering info. Callers write the comma before this and close the object afterwards.
            bool needComma = false;
            VIOutput.Append(JNDiagram.Quote()).Append(":");
            VIOutput.Append("[");

            foreach (var diagram in structure.Diagrams)
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                await diagram.AcceptVisitorAsync(this);
            }

            VIOutput.Append("]");
            VIOutput.Append(",")
                .Append(JNDiagramBorderNodes.Quote()).Append(":");
            VIOutput.Append("[");

            needComma = false;
            foreach (var borderNode in structure.BorderNodes)
            {
                // Each skipped kind is written as part of another node. Left shift registers are
                // written by VisitRightShiftRegister, feedback init nodes by
                // VisitFeedbackInputNode, and read posers by the matching write poser visitor.
                if (borderNode is LeftShiftRegister || borderNode is FeedbackInitNode || borderNode is IReadPoser)
                {
                    continue; // not handled by these default algorithms
                }
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;

                await borderNode.AcceptVisitorAsync(this);
            }

            VIOutput.Append("]");
            AppendDownstreamNodes(structure);
        }

        /// <summary>
        /// Native Timed Loop Ear visitor
        /// </summary>
        /// <param name="nativeTimedLoopEar">The node to visit</param>
        public void VisitNativeTimedLoopEar(NativeTimedLoopEar nativeTimedLoopEar)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(nativeTimedLoopEar, JTTimedLoopEar);
            VIOutput.Append(",");
            AppendPair(JNTunnelDirection, (int)nativeTimedLoopEar.Direction);
            VIOutput.Append(",");
            AppendTerminals(nativeTimedLoopEar);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Tunnel visitor
        /// </summary>
        /// <param name="tunnel">The node to visit</param>
        protected override void VisitTunnel(Tunnel tunnel)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(tunnel, JTTunnel);
            VIOutput.Append(",");
            AppendPair(JNTunnelDirection, (int)tunnel.Direction);
            VIOutput.Append(",");
            // Concatenating takes precedence over auto-indexing, so a tunnel marked as both writes
            // 2.
            int mode = tunnel.IsConcatenating ? 2 :
                       tunnel.IsAutoIndexed ? 1 : 0;
            AppendPair(JNTunnelMode, mode);
            VIOutput.Append(",");
            AppendPair(JNTunnelConditional, tunnel.IsConditional ? "true" : "false");
            VIOutput.Append(",");

            VIOutput.Append(JNTunnelOuter.Quote()).Append(":");
            VIOutput.Append("[");
            bool needComma = false;
            for (int outerTerminalIndex = 0; outerTerminalIndex < tunnel.OuterTerminalsCount; outerTerminalIndex++)
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                AppendTerminal(tunnel.GetOuterTerminal(outerTerminalIndex));
            }

            VIOutput.Append("]")
                    .Append(",");
            VIOutput.Append(JNTunnelInner.Quote()).Append(":");
            VIOutput.Append("[");
            needComma = false;
            // Inner terminals are flattened diagram by diagram. For example, three diagrams with
            // two inner terminals each give six entries, where entry k is terminal k % 2 of
            // diagram k / 2.
            for (int diagramIndex = 0; diagramIndex < tunnel.ParentStructure.Diagrams.Count; diagramIndex++)
            {
                for (int innerTerminalIndex = 0; innerTerminalIndex < tunnel.InnerTerminalsPerDiagramCount; innerTerminalIndex++)
                {
                    if (needComma)
                    {
                        VIOutput.Append(",");
                    }

                    needComma = true;
                    AppendTerminal(tunnel.GetInnerTerminal(diagramIndex, innerTerminalIndex));
                }
            }

            VIOutput.Append("]");
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Writes one data item. nextConnectorPaneIndex advances only for items that are not
        /// Private.
        /// </summary>
        private void ProcessDataItem(DataItem dataItem, bool needComma, ref int nextConnectorPaneIndex)
        {
            if (needComma)
            {
                VIOutput.Append(",");
            }

            VIOutput.Append(ObjectStart);

            AppendPair(JNDataItemName, JsonSerializationHelper.EscapeStringLiteral(dataItem.Name, true));
            VIOutput.Append(",");
            AppendPair(JNDataItemType, TypeSerializer.BasicTypeFromNIType(dataItem.DataType, TypeInfo));
            VIOutput.Append(",");
            AppendPair(JNDataItemId, GetDataItemUniqueId(dataItem));
            VIOutput.Append(",");
            AppendPair(JNDataItemConnectorPaneConfiguration, (int)dataItem.ConnectorPaneConfiguration);
            VIOutput.Append(",");

            // Private items write i as -1 and pos as "-1". For example, items public A, private B
            // and public C get i values 0, -1 and 1.
            int connectorPaneIndex = -1;
            if (dataItem.ConnectorPaneConfiguration != DataItemConnectorPaneConfiguration.Private)
            {
                connectorPaneIndex = nextConnectorPaneIndex;
                nextConnectorPaneIndex = nextConnectorPaneIndex + 1;
            }

            AppendPair(JNDataItemConnectorPaneIndex, connectorPaneIndex);
            VIOutput.Append(",");
            var connectorPanePositionValue = connectorPaneIndex == -1 ? "-1" : VIRefnumJsonSerializationHelpers.EncodeConnectorPanePositionValue(dataItem.ConnectorPaneName);
            AppendPair(JNNGPos, connectorPanePositionValue);
            VIOutput.Append(",");

            // Outputs write their output passing rule and inputs write their input rule, each as
            // the enum's integer value.
            int passingRule = (int)(dataItem.IsOutput ? dataItem.ConnectorPaneOutputPassingRule : dataItem.ConnectorPaneInputPassingRule);
            AppendPair(JNDataItemConnectorPanePassingRule, passingRule);
            VIOutput.Append(",");

            AppendPair(JNDataItemBufferSize, dataItem.BufferSize);
            VIOutput.Append(",");

            AppendPair(JNDataItemIsLatched, dataItem.IsLatched);
            VIOutput.Append(",");

            // The default value goes to the marshaling list; v holds its position in that list,
            // not the value itself.
            object defaultValue = GetOrCreateDefaultValue(dataItem);
            AppendPair(JNDataItemDefaultValueId, RegisterValueForMarshaling(dataItem.DataType, defaultValue));

            bool hasNonStandardDiagramAccessor = DataItemHasNonStandardDiagramAccessorHelper.GetDataItemHasNonStandardDiagramAccessor(dataItem);
            // The a object appears only when the item has a non-standard diagram accessor, and it
            // then always holds true.
            if (hasNonStandardDiagramAccessor)
            {
                VIOutput.Append(",");
                VIOutput.Append(JNAttributes.Quote()).Append(":").Append(ObjectStart);
                AppendPair(JNHasNonStandardDiagramAccessor, hasNonStandardDiagramAccessor);
                VIOutput.Append(ObjectEnd);
            }

            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Tries the item's own default first, then the type's default. Only for fixed-size arrays
        /// does it fall back to allocating arrays; any other type whose default is null returns
        /// null.
        /// </summary>
        private static object GetOrCreateDefaultValue(DataItem dataItem)
        {
            object defaultValue = dataItem.DefaultValue ?? dataItem.DataType.CreateDefaultValue();
            if (defaultValue != null)
            {
                return defaultValue;
            }

            NIType dataType = dataItem.DataType;
            if (dataType.IsFixedSizeArray())
            {
                // For class items, you can have fixed size arrays of non-elementary types. However, we cannot add extra parentheses to either
                // the dataType or defaultValue to control the dimensionality, as we already have extra parentheses. If 2D arrays are defined
                // in the future, that could create an ambiguity around what is a 3D array of 1D dimensionality versus a 2D array of 2D dimensionality.
                // We allocate an default value based on the element type at the size indicated by the fixed size array, confirming array indices
                // (and therefore addresses) for each element are preserved by the subsequent deserialization.
                defaultValue = dataType.CreateDefaultValueAllocatingArrays();
                if (defaultValue == null)
                {
                    throw new InvalidOperationException($"DataItem with invalid fixed size array type cannot instantiate default value: {dataType}");
                }
            }

            return defaultValue;
        }

        private int GetDataItemUniqueId(DataItem dataItem)
        {
            return _uniqueIdFromDataItem[dataItem];
        }

        /// <summary>
        /// Creates a  mapping of Data Item index to Connector Pane (Param) name. Is based solely on
        /// the connectorPaneType param, which can be created from any sourced that contains a
        /// ConnectorPane NIType.
        /// </summary>
        /// <param name="connectorPaneType">ConnectorPane type from which to build the name -> index
        /// mapping dictionary</param>
        /// <returns>Dictionary from Connector Pane Parameter name to its index</returns>
        private Dictionary<string, int> CreateParameterConnectorPaneNameToDataItemIndexMap(NIType connectorPaneType)
        {
            // Values are parameter positions in GetParameters order; a repeated name keeps its
            // last position.
            var dictionary = new Dictionary<string, int>();
            var paramIdx = 0;
            foreach (var param in connectorPaneType.GetParameters())
            {
                dictionary[param.GetName()] = paramIdx;
                paramIdx++;
            }

            return dictionary;
        }

        private void AppendThrallMapEntries(ThrallMap thrallMap, Dictionary<string, int> connectorPaneDataItemIdByName)
        {
            var needComma = false;
            // Every thrall name and source name must be a key of the map, otherwise the lookup
            // throws KeyNotFoundException. For example, with a→0, b→1 and out→2, thrall "out" with
            // sources a and b writes {"t":2,"s":[0,1]}.
            foreach (string thrallName in thrallMap.Keys)
            {
                if (needComma)
                {
                    VIOutput.Append(",");
                }

                needComma = true;
                this.VIOutput.Append(ObjectStart);
                var thrallIdx = connectorPaneDataItemIdByName[thrallName];
                AppendPair(JNThrallMapThrallIndex, thrallIdx).Append(",");

                string jsonArray = MakeArray(string.Join(",", thrallMap[thrallName].Select(thrallMapSource => connectorPaneDataItemIdByName[thrallMapSource])));
                AppendPair(JNThrallMapSourceIndices, jsonArray);
                this.VIOutput.Append(ObjectEnd);
            }
        }

        /// <summary>
        /// Dfir Root visitor
        /// </summary>
        /// <param name="dfirRoot">The node to visit</param>
        protected override void VisitDfirRoot(DfirRoot dfirRoot)
        {
            throw new InvalidOperationException("Should not reach non async version");
        }

        /// <summary>
        /// Dfir Root visitor (async visit)
        /// </summary>
        /// <param name="dfirRoot">The node to visit</param>
        protected override async Task VisitDfirRootAsync(DfirRoot dfirRoot)
        {
            // This root must be visited before any diagram, because it fills
            // _uniqueIdFromDataItem, which data accessors read through GetDataItemUniqueId. d is
            // always written as true.
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(dfirRoot, JTVI).Append(",");
            var runtimeName = dfirRoot.BuildSpec.OutputName.EditorNameToRuntimeName(_targetName).DfirRootNameToRuntimeString();
            AppendPair(JNVIName, QuoteAndEscape(runtimeName)).Append(",");
            AppendPair(JNVIReentrancy, (int)dfirRoot.Reentrancy).Append(",");
            AppendPair(JNCPTMPattern, VIRefnumJsonSerializationHelpers.EncodeConnectorPaneSize(dfirRoot.GetConnectorPaneHeight(), dfirRoot.GetConnectorPaneWidth())).Append(",");
            AppendPair(JNVIIsDebuggable, true).Append(",");
            VIOutput.Append(JNVIDataItems.Quote()).Append(":");
            VIOutput.Append("[");
            bool needComma = false;

            int connectorPaneIndex = 0;

            List<DataItem> connectorPaneDataItems = new List<DataItem>();
            List<DataItem> nonConnectorPaneDataItems = new List<DataItem>();
            Dictionary<string, int> connectorPaneDataItemIndicesByName = new Dictionary<string, int>();
            // Connector pane items come first and get ids 0, 1 and so on in connector pane order;
            // the remaining items continue the numbering. For example, two connector pane items
            // and one other item get 0, 1 and 2.
            NationalInstruments.SourceModel.SortableDataItemExtensions.SortDataItemsInConnectorPaneOrder(dfirRoot.DataItems, out connectorPaneDataItems, out nonConnectorPaneDataItems);

            var dataItemUniqueId = 0;
            foreach (var dataItem in connectorPaneDataItems)
            {
                Log.Assert(3595826069u, _uniqueIdFromDataItem != null, "call PrepareToSerialize first if running from test framework");
                _uniqueIdFromDataItem[dataItem] = dataItemUniqueId++;
                // The thrall map below resolves names to these ids, so only connector pane items
                // can appear in it.
                connectorPaneDataItemIndicesByName[dataItem.ConnectorPaneName] = _uniqueIdFromDataItem[dataItem];
                this.ProcessDataItem(dataItem, needComma, ref connectorPaneIndex);
                needComma = true;
            }

            foreach (var dataItem in nonConnectorPaneDataItems)
            {
                _uniqueIdFromDataItem[dataItem] = dataItemUniqueId++;
                this.ProcessDataItem(dataItem, needComma, ref connectorPaneIndex);
                needComma = true;
            }

            VIOutput.Append("]");
            VIOutput.Append(",");
            VIOutput.Append(JNVIThrallMap.Quote()).Append(":");
            VIOutput.Append("[");
            ThrallMap thrallMap = dfirRoot.GetThrallMap();
            if (thrallMap != null)
            {
                AppendThrallMapEntries(thrallMap, connectorPaneDataItemIndicesByName);
            }

            VIOutput.Append("]");
            VIOutput.Append(",");
            VIOutput.Append(JNDiagram.Quote()).Append(":");
            VIOutput.Append("[");
            // Only the root's first diagram is written, still inside a one-element D array.
            await dfirRoot.Diagrams.First().AcceptVisitorAsync(this);
            VIOutput.Append("]");
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// While Loop visitor (async visit)
        /// </summary>
        /// <param name="whileLoop">The node to visit</param>
        protected override async Task VisitWhileLoopAsync(WhileLoop whileLoop)
        {
            VIOutput.Append(ObjectStart);
            AppendNodeTypeAndSourceId(whileLoop, JTWhileLoop);
            VIOutput.Append(",");
            await VisitLoopAsync(whileLoop);
            VIOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Wire visitor
        /// </summary>
        /// <param name="wire">The wire to visit</param>
        protected override void VisitWire(Wire wire)
        {
            WiresOutput.Append(ObjectStart);
            WiresOutput.Append(JNSourceIdentifier.Quote()).Append(":").Append(JsonSerializationHelper.MakeStringLiteral(wire.SourceModelIdentifierString)).Append(",");
            WiresOutput.Append(JNWireTerminals.Quote()).Append(":");
            // The T array starts with the id of the terminal connected to the wire's source,
            // followed by the terminal connected to each sink, in SinkTerminals order.
            WiresOutput.Append("[");

            // wires don't actually exist in LabVIEW, so this sort of switcharoo makes the rest of the system come out ahead.
            WiresOutput.Append(wire.SourceTerminal.ConnectedTerminal.UniqueId).Append(",");
            bool needComma = false;
            foreach (var sinkTerminal in wire.SinkTerminals)
            {
                if (needComma)
                {
                    WiresOutput.Append(",");
                }

                needComma = true;
                WiresOutput.Append(sinkTerminal.ConnectedTerminal.UniqueId);
            }

            WiresOutput.Append("]");
            // AppendDownstreamNodes writes to VIOutput; the wire's ordering info belongs in WiresOutput.
            var nodesOutput = VIOutput;
            VIOutput = WiresOutput;
            AppendDownstreamNodes(wire);
            VIOutput = nodesOutput;
            WiresOutput.Append(ObjectEnd);
        }

        /// <summary>
        /// Standard dispose pattern
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the buffers; the finalizer path returns without
            // touching them. Afterwards VIOutput and WiresOutput are null.
            if (!disposing)
            {
                return;
            }

            if (VIOutput != null)
            {
                VIOutput.Dispose();
                VIOutput = null;
            }

            if (WiresOutput != null)
            {
                WiresOutput.Dispose();
                WiresOutput = null;
            }
        }
        #endregion

        #region Internal Fields

        /// <summary>
        /// Output of the serialization
        /// </summary>
        internal Utf8StringBuilder VIOutput;

        /// <summary>
        /// Wire output from serialization
        /// </summary>
        internal Utf8StringBuilder WiresOutput;

        /// <summary>
        /// Connector Pane Terminal Map to use for serialization
        /// </summary>
        internal IConnectorPaneInfoMapping CptmMapping;

        /// <summary>
        /// Debug serialization
        /// </summary>
        internal bool Debug;
        
        /// <summary>
        /// Strict serialization in JSON format
        /// </summary>
        internal bool Strict;

        /// <summary>
        /// The json codegen target
        /// </summary>
        private readonly QualifiedName _targetName;

        #endregion

        #region Internal members

        /// <summary>
        /// Identity transform, used wherever a terminal type is written without change.
        /// </summary>
        private readonly Func<NIType, NIType> _noTypeTransformation = x => x;

        /// <summary>
        /// The marshaler to do our "out of line" marshaling of our constant data initializers.
        /// </summary>
        private readonly NativeMarshal _marshaler;

        /// <summary>
        /// We later need values to be marshaled to generate data initializers, but we don't want to have
        /// two data traversals (this one, and marshaling).  Therefore we collect all values together
        /// during this traversal to generate them.
        /// </summary>
        private readonly List<object> _valuesToMarshal = new List<object>();

        /// <summary>
        /// Source ids already handed out to method calls by AppendNodeSourceId. Neither
        /// SerializeAsync nor PrepareToSerialize resets this set.
        /// </summary>
        private readonly HashSet<string> _methodCallJsonIds = new HashSet<string>();

        /// <summary>
        /// Register a value to be marshaled into an initializer buffer at runtime, such as a constant (value)
        /// for editor CalcConstant primitives.
        /// </summary>
        /// <param name="type">The type to marshal</param>
        /// <param name="value">The value to marshal</param>
        /// <returns>A id for accessing the marshal value</returns>
        private int RegisterValueForMarshaling(NIType type, object value)
        {
            // Ids are positions in _valuesToMarshal: the first value registered in a serialization
            // is 0 and the next is 1. SerializeAsync clears the list, so ids match MarshalValue
            // only until the next serialization.
            DataServices.VerifyValueForNIType(value, type);
            _valuesToMarshal.Add(value);
            return _valuesToMarshal.Count - 1;
        }

        /// <summary>
        /// Feedback initializer index per loop. VisitLoopAsync fills it and VisitFeedbackInputNode
        /// reads it.
        /// </summary>
        private readonly Dictionary<Loop, int> _loopWithFeedbackInitializerIndices = new Dictionary<Loop, int>();

        /// <summary>
        /// Null until PrepareToSerialize runs. VisitDfirRootAsync fills it and GetDataItemUniqueId
        /// reads it, throwing KeyNotFoundException for an item the root did not list.
        /// </summary>
        private Dictionary<DataItem, int> _uniqueIdFromDataItem;
        #endregion
    }
}
