using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.Restricted.NativeTarget
{
   /// <summary>
   /// Encapsulates information about a signal in the generated code.
   /// </summary>
   public struct SignalInfo : IEquatable<SignalInfo>
   {
      internal SignalInfo(Uid sourceTerminalUid, DebugIndex afterDebugIndex)
      {
         _sourceTerminalUid = sourceTerminalUid;
         _afterDebugIndex = afterDebugIndex;
      }
      internal Uid SourceTerminalUid
      {
         get { return _sourceTerminalUid; }
      }
      internal DebugIndex AfterDebugIndex
      {
         get { return _afterDebugIndex; }
      }
      /// <summary>
      /// Gets a hashcode for this SignalInfo.
      /// </summary>
      /// <returns>A hashcode for this SignalInfo.</returns>
      public override int GetHashCode()
      {
         // Equal SignalInfo values have equal fields, so XOR of the two field hashes stays
         // consistent with Equals.
         return SourceTerminalUid.GetHashCode() ^ AfterDebugIndex.GetHashCode();
      }

      /// <summary>
      /// Compares this SignalInfo to another object.
      /// </summary>
      /// <param name="obj">Object to compare to.</param>
      /// <returns>True if "obj" is a SignalInfo and equal to this object.</returns>
      public override bool Equals(object obj)
      {
         if (!(obj is SignalInfo))
         {
            return false;
         }
         return Equals((SignalInfo)obj);
      }

      /// <summary>
      /// Compares this SignalInfo to another SignalInfo.
      /// </summary>
      /// <param name="other">SignalInfo to compare to.</param>
      /// <returns>True if the SignalInfo are equal.</returns>
      public bool Equals(SignalInfo other)
      {
         return SourceTerminalUid == other.SourceTerminalUid &&
                AfterDebugIndex == other.AfterDebugIndex;
      }

      /// <summary>
      /// Checks if two SignalInfo are equal.
      /// </summary>
      /// <param name="signal1">SignalInfo to compare.</param>
      /// <param name="signal2">SignalInfo to compare.</param>
      /// <returns>True if the Signal are equal.</returns>
      public static bool operator ==(SignalInfo signal1, SignalInfo signal2)
      {
         return signal1.Equals(signal2);
      }

      /// <summary>
      /// Checks if two SignalInfo are unequal.
      /// </summary>
      /// <param name="signal1">SignalInfo to compare.</param>
      /// <param name="signal2">SignalInfo to compare.</param>
      /// <returns>True if the SignalInfo are not equal.</returns>
      public static bool operator !=(SignalInfo signal1, SignalInfo signal2)
      {
         return !signal1.Equals(signal2);
      }

      readonly Uid _sourceTerminalUid;
      readonly DebugIndex _afterDebugIndex;
   }

   /// <summary>
   /// Encapsulates information about a wire in the generated code.
   /// </summary>
   public struct WireInfo : IEquatable<WireInfo>
   {
      internal WireInfo(Uid sourceTerminalUid, IList<Uid> destinationNodeUids)
      {
         _sourceTerminalUid = sourceTerminalUid;
         _destinationNodeUids = destinationNodeUids;
      }

      internal Uid SourceTerminalUid
      {
         get { return _sourceTerminalUid; }
      }

      internal IList<Uid> DestinationNodeUids
      {
         get { return _destinationNodeUids; }
      }

      /// <summary>
      /// Gets a hashcode for this WireInfo.
      /// </summary>
      /// <returns>A hashcode for this WireInfo.</returns>
      public override int GetHashCode()
      {
         return SourceTerminalUid.GetHashCode() ^ DestinationNodeUids.GetHashCode();
      }

      /// <summary>
      /// Compares this WireInfo to another object.
      /// </summary>
      /// <param name="obj">Object to compare to.</param>
      /// <returns>True if "obj" is a WireInfo and equal to this object.</returns>
      public override bool Equals(object obj)
      {
         if (!(obj is WireInfo))
         {
            return false;
         }
         return Equals((WireInfo)obj);
      }

      /// <summary>
      /// Compares this WireInfo to another WireInfo.
      /// </summary>
      /// <param name="other">WireInfo to compare to.</param>
      /// <returns>True if the WireInfo are equal.</returns>
      public bool Equals(WireInfo other)
      {
         return SourceTerminalUid == other.SourceTerminalUid && DestinationNodeUids == other.DestinationNodeUids;
      }

      /// <summary>
      /// Checks if two WireInfo are equal.
      /// </summary>
      /// <param name="wire1">WireInfo to compare.</param>
      /// <param name="wire2">WireInfo to compare.</param>
      /// <returns>True if the WireInfo are equal.</returns>
      public static bool operator ==(WireInfo wire1, WireInfo wire2)
      {
         return wire1.Equals(wire2);
      }

      /// <summary>
      /// Checks if two WireInfo are unequal.
      /// </summary>
      /// <param name="wire1">WireInfo to compare.</param>
      /// <param name="wire2">WireInfo to compare.</param>
      /// <returns>True if the WireInfo are not equal.</returns>
      public static bool operator !=(WireInfo wire1, WireInfo wire2)
      {
         return !wire1.Equals(wire2);
      }

      readonly Uid _sourceTerminalUid;
      readonly IList<Uid> _destinationNodeUids;
   }

   /// <summary>
   /// Maps debug indexes to their corresponding code generation Uids.
   /// </summary>
   public class NativeDebugMaps : IDebugMaps
   {
      /// <summary>
      /// Constructs a NativeDebugMaps.
      /// </summary>
      public NativeDebugMaps(IDictionary<DebugIndex, Uid> nodeAfterDebugIndexToNodeUid,
         IDictionary<SignalIndex, SignalInfo> signalIndexToSignalInfo,
         IDictionary<Uid, DebugIndex> nodeUidToBeforeDebugIndex, IDictionary<Uid, string> sourceUidToStringIdentifier,
         IDictionary<Uid, WireInfo> signalUidToWireInfo)
      {
         // Each "as" cast leaves its field null when the passed dictionary does not also implement
         // IReadOnlyDictionary. Callers must therefore pass such types, which Dictionary<TKey,
         // TValue> does.
         _nodeAfterDebugIndexToNodeUid = nodeAfterDebugIndexToNodeUid as IReadOnlyDictionary<DebugIndex, Uid>;
         _signalIndexToSignalInfo = signalIndexToSignalInfo as IReadOnlyDictionary<SignalIndex, SignalInfo>;
         _nodeUidToBeforeDebugIndex = nodeUidToBeforeDebugIndex as IReadOnlyDictionary<Uid, DebugIndex>;
         _sourceUidToStringIdentifier = sourceUidToStringIdentifier as IReadOnlyDictionary<Uid, string>;
         _signalUidToWireInfo = signalUidToWireInfo as IReadOnlyDictionary<Uid, WireInfo>;
      }

      /// <summary>
      /// Format string for CheckArgumentType, where {0} receives the expected
      /// BlockDiagramObjectType.
      /// </summary>
      static internal readonly string IdentifierExceptionMessage = "Identifier here must be {0}".NotLocalized();

      #region IDebugMaps Implementation

      /// <summary>
      /// Identifies the type of the block diagram object referenced at the given string identifier.
      /// </summary>
      /// <param name="identifier">String identifier provided externally.</param>
      /// <returns>The type of the block diagram object.</returns>
      public BlockDiagramObjectType GetBlockDiagramObjectType(string identifier)
      {
         var sourceUid = GetSourceUidFromStringIdentifier(identifier);
         // A null or empty identifier always yields NotFound, even if some uid maps to that text.
         if (string.IsNullOrEmpty(identifier) || !sourceUid.HasValue)
         {
            return BlockDiagramObjectType.NotFound;
         }
         // Signal is tested before Node, so a uid present both in the wire map and in a node map
         // is reported as a Signal. A wire counts only when its source terminal also has a
         // SignalInfo entry.
         if (_signalUidToWireInfo.ContainsKey(sourceUid.Value) &&
            GetAfterDebugIndexFromSourceTerminalUid(_signalUidToWireInfo[sourceUid.Value].SourceTerminalUid).HasValue)
         {
            return BlockDiagramObjectType.Signal;
         }
         // A node is recognised by either an explicit before index or an after index. Either one
         // is enough.
         if (_nodeUidToBeforeDebugIndex.ContainsKey(sourceUid.Value) || GetNodeAfterDebugIndexFromNodeUid(sourceUid.Value).HasValue)
         {
            return BlockDiagramObjectType.Node;
         }
         return BlockDiagramObjectType.NotFound;
      }

      /// <summary>
      /// Gets the debug index corresponding to the code immediately before the code in question.
      /// Throws a debugging support exception if the identifier doesn't match an interesting node with a corresponding index.
      /// </summary>
      /// <param name="identifier">String identifier provided externally.</param>
      /// <returns>DebugIndex of the portion of code immediately before the code in question.</returns>
      public DebugIndex GetNodeBeforeDebugIndex(string identifier)
      {
         // CheckArgumentType throws ArgumentException unless the identifier classifies as a Node,
         // so the lookups below are expected to succeed.
         CheckArgumentType(identifier, BlockDiagramObjectType.Node);
         Uid sourceUid = GetValueOrThrow(GetSourceUidFromStringIdentifier(identifier));
         // Without an explicit before index, the index just below the after index is used. A node
         // whose after index is 12 gets before index 11.
         return _nodeUidToBeforeDebugIndex.ContainsKey(sourceUid)
            ? _nodeUidToBeforeDebugIndex[sourceUid]
            : new DebugIndex(GetValueOrThrow(GetNodeAfterDebugIndexFromNodeUid(sourceUid)).Value - 1);
      }

      /// <summary>
      /// Gets the debug index corresponding to the code immediately after the code in question. 
      /// Throws a debugging support exception if the identifier doesn't match an interesting node with a corresponding index.
      /// </summary>
      /// <param name="identifier">String identifier provided externally.</param>
      /// <returns>DebugIndex of the portion of code immediately after the code in question.</returns>
      public DebugIndex GetNodeAfterDebugIndex(string identifier)
      {
         CheckArgumentType(identifier, BlockDiagramObjectType.Node);
         Uid sourceUid = GetValueOrThrow(GetSourceUidFromStringIdentifier(identifier));
         return GetValueOrThrow(GetNodeAfterDebugIndexFromNodeUid(sourceUid));
      }

      /// <summary>
      /// Gets the debug index corresponding to the code immediately after the portion of code that sets the
      /// relevant signal. Throws a debugging support exception if the identifier doesn't match an interesting node 
      /// with a corresponding signal index.
      /// </summary>
      /// <param name="identifier">String identifier provided externally.</param>
      /// <returns>DebugIndex of the portion of code immediately after the setting of the relevant signal.</returns>
      public DebugIndex GetSignalDebugIndex(string identifier)
      {
         CheckArgumentType(identifier, BlockDiagramObjectType.Signal);
         Uid sourceUid = GetValueOrThrow(GetSourceUidFromStringIdentifier(identifier));
         // The Signal check above guarantees this key exists and that its source terminal has an
         // after index.
         WireInfo wireInfo = _signalUidToWireInfo[sourceUid];
         return GetValueOrThrow(GetAfterDebugIndexFromSourceTerminalUid(wireInfo.SourceTerminalUid));
      }

      /// <summary>
      /// Gets the signal index corresponding to the signal in question. Throws a debugging support exception 
      /// if the identifier doesn't match an interesting node with a corresponding signal index.
      /// </summary>
      /// <param name="identifier">String identifier provided externally.</param>
      /// <returns>SignalIndex of the relevant signal.</returns>
      public SignalIndex GetSignalIndex(string identifier)
      {
         CheckArgumentType(identifier, BlockDiagramObjectType.Signal);
         Uid sourceUid = GetValueOrThrow(GetSourceUidFromStringIdentifier(identifier));
         Uid terminalUid = _signalUidToWireInfo[sourceUid].SourceTerminalUid;
         // The index comes from the SignalInfo whose SourceTerminalUid matches. If several match,
         // the first one enumerated is used.
         return GetValueOrThrow(GetSignalIndexFromSourceTerminalUid(terminalUid));
      }

      /// <summary>
      /// Gets the string identifier corresponding to the code immediately before the suspension that could be used
      /// to specify suspension of execution.
      /// Returns null if the debugIndex doesn't match an interesting node with a corresponding identifier.
      /// </summary>
      /// <param name="debugIndex">DebugIndex representing a point of code.</param>
      /// <param name="breakObjectType">Limits the results based on the caller's needs.</param>
      /// <returns>The corresponding string identifier if the node is interesting, null otherwise.</returns>
      public string GetBreakingIdentifier(DebugIndex debugIndex, BreakObjectType breakObjectType)
      {
         Uid sourceUid;
         string identifier;
         // Only after indexes identify a breaking node here, and entries in
         // _nodeUidToBeforeDebugIndex are not consulted.
         return _nodeAfterDebugIndexToNodeUid.TryGetValue(debugIndex, out sourceUid) && _sourceUidToStringIdentifier.TryGetValue(sourceUid, out identifier)
            ? identifier
            : null;
      }


      /// <summary>
      /// Gets the string identifier corresponding to the code that created the signal at the given signal index.
      /// Returns null if the signalIndex doesn't correspond to an interesting signal with an identifier.
      /// </summary>
      /// <param name="signalIndex">SignalIndex for a specific signal.</param>
      /// <returns>The corresponding string identifier if the node is interesting, null otherwise.</returns>
      public string GetProbeAndHighlightingIdentifier(SignalIndex signalIndex)
      {
         SignalInfo info;
         bool found = _signalIndexToSignalInfo.TryGetValue(signalIndex, out info);
         if (!found)
         {
            return null;
         }
         // The identifier belongs to the wire whose source terminal produced the signal, not to
         // the terminal itself.
         var uid = GetSignalUidFromSourceTerminalUid(info.SourceTerminalUid);
         string identifier;
         return found && uid.HasValue && _sourceUidToStringIdentifier.TryGetValue(uid.Value, out identifier)
            ? identifier
            : null;
      }

      /// <summary>
      /// Gets the signals that are fanned into the specified node indicated by its debug index (passed macro) location.
      /// Returns null if the nodeDebugIndex doesn't cooralate to a node used in code generation.
      /// </summary>
      /// <param name="nodeDebugIndex">An index indicating a unique node in code generation.</param>
      /// <returns>A list of signal indexes.</returns>
      public IReadOnlyList<SignalIndex> GetNodeInputSignalIndexes(DebugIndex nodeDebugIndex)
      {
         Uid nodeUid;
         // Null, not an empty list, is returned both for an unknown debug index and for a node
         // with no incoming wires.
         if (_nodeAfterDebugIndexToNodeUid.TryGetValue(nodeDebugIndex, out nodeUid))
         {
            // Every wire feeding this node must have a SignalInfo for its source terminal,
            // otherwise GetValueOrThrow fails. Each call scans all wires.
            var signalIndexes = _signalUidToWireInfo.Where(pair => pair.Value.DestinationNodeUids.Contains(nodeUid))
                                                    .Select(pair => GetValueOrThrow(GetSignalIndexFromSourceTerminalUid(pair.Value.SourceTerminalUid)))
                                                    .ToList();
            if (signalIndexes.Any())
            {
               return signalIndexes;
            }
         }

         return null;
      }

      /// <summary>
      /// Gets the string identifier corresponding to the node that is the immediate source for all of the parameters
      /// it set.
      /// Throws a debugging support exception if the identifier doesn't match an interesting node with a corresponding index.
      /// </summary>
      /// <param name="identifier">String identifier provided externally. It must reference a node.</param>
      /// <returns>An identifier for the node immediately preceding the node referenced by the argument.</returns>
      public string GetPrecedentNodeIdentifier(string identifier)
      {
         CheckArgumentType(identifier, BlockDiagramObjectType.Node);
         // The predecessor is found by treating this node's before index as another node's after
         // index. Before index 11 resolves to the node whose after index is 11. If no node has
         // that after index, the indexer throws KeyNotFoundException, and the same happens if that
         // node has no identifier.
         DebugIndex nodeDebugIndex = GetNodeBeforeDebugIndex(identifier);
         var uid = _nodeAfterDebugIndexToNodeUid[nodeDebugIndex];
         return _sourceUidToStringIdentifier[uid];
      }
      #endregion

      #region Private methods

      /// <summary>
      /// Rejects identifiers that classify as a different type or as NotFound.
      /// </summary>
      private void CheckArgumentType(string identifier, BlockDiagramObjectType type)
      {
         if (GetBlockDiagramObjectType(identifier) != type)
         {
            throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, IdentifierExceptionMessage, type));
         }
      }

      /// <summary>
      /// This reverse lookup is a linear scan over all identifiers. If several uids share one
      /// identifier, whichever comes first in dictionary enumeration wins, and that order is not
      /// specified.
      /// </summary>
      private Uid? GetSourceUidFromStringIdentifier(string identifier)
      {
         var result = _sourceUidToStringIdentifier.Where(pair => pair.Value == identifier).Select(pair => pair.Key);
         return GetFirstElementOrNull(result);
      }

      private DebugIndex? GetNodeAfterDebugIndexFromNodeUid(Uid nodeUid)
      {
         var result = _nodeAfterDebugIndexToNodeUid.Where(pair => pair.Value == nodeUid).Select(pair => pair.Key);
         return GetFirstElementOrNull(result);
      }

      private DebugIndex? GetAfterDebugIndexFromSourceTerminalUid(Uid sourceTerminalUid)
      {
         var result =
            _signalIndexToSignalInfo.Where(pair => pair.Value.SourceTerminalUid == sourceTerminalUid)
                                    .Select(pair => pair.Value.AfterDebugIndex);
         return GetFirstElementOrNull(result);
      }

      private Uid? GetSignalUidFromSourceTerminalUid(Uid sourceTerminalUid)
      {
         var result = _signalUidToWireInfo.Where(pair => pair.Value.SourceTerminalUid == sourceTerminalUid)
                                          .Select(pair => pair.Key);
         return GetFirstElementOrNull(result);
      }

      private SignalIndex? GetSignalIndexFromSourceTerminalUid(Uid sourceTerminalUid)
      {
         var result = _signalIndexToSignalInfo.Where(pair => pair.Value.SourceTerminalUid == sourceTerminalUid)
                                              .Select(pair => pair.Key);
         return GetFirstElementOrNull(result);
      }

      /// <summary>
      /// Returns null for an empty sequence, which lets the value-type lookups above report "not
      /// found".
      /// </summary>
      private T? GetFirstElementOrNull<T>(IEnumerable<T> collection) where T : struct
      {
         return collection.Any() ? collection.First() : (T?)null;
      }

      /// <summary>
      /// After the assertion, reading Value on an empty nullable throws InvalidOperationException,
      /// so callers never receive a default value.
      /// </summary>
      private T GetValueOrThrow<T>(T? it) where T : struct
      {
         Core.Log.Assert(2879030292, it.HasValue, "Why cound't we find the specified ".NotLocalized() + typeof(T) + "?");
         return it.Value;
      }

      #endregion

      private IReadOnlyDictionary<DebugIndex, Uid> _nodeAfterDebugIndexToNodeUid;
      private IReadOnlyDictionary<SignalIndex, SignalInfo> _signalIndexToSignalInfo;
      private IReadOnlyDictionary<Uid, DebugIndex> _nodeUidToBeforeDebugIndex;
      private IReadOnlyDictionary<Uid, string> _sourceUidToStringIdentifier;
      private IReadOnlyDictionary<Uid, WireInfo> _signalUidToWireInfo;
   }
}
