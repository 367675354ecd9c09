using NationalInstruments;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
	/// <summary>
	/// A transform to replace all TimedLoop structures by NativeTimedLoop structures.
	/// While doing so, also decompose the border nodes to no longer have built-ins,
	/// but setup a private data with explicit contents and initial value.
	/// Finally, also set the allocation strategy of all VIs to preallocate. 
	/// When LVRT'ing a VI, the border nodes end up as bundle nodes somewhere at the bottom
	/// of the scheduling graph, meaning that the borders to not belong to any particular
	/// timed loop structure. This subsequently causes a number of issues. The scheduling
	/// algorithms get confused by the out-of-place excution stages. Moving/copying
	/// bundle nodes (which might be the result of border nodes) would likewise
	/// move/copy the bundle to the wrong loop.
	/// </summary>
	public class TimedLoopDecomposition : IAsyncDfirTransform
	{
		/// <summary>
		/// Adjusts timed loops such that their default timing sources
		/// all appear in the private data of the loops.
		/// </summary>
		/// <param name="dfirRoot">Dfir to execute transform on</param>
		/// <param name="cancellationToken">Cancellation token for this compile</param>
		/// <returns>The async operation.</returns>
		public async Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
		{
			// The root diagram itself never preallocates; only diagrams nested inside a native
			// timed loop (directly or deeper) get preallocation, as decided in the recursion
			// below.
			await ExecuteDiagramRecursiveAsync(dfirRoot.BlockDiagram, cancellationToken, preallocateAllVIs: false);
		}

		private async Task ExecuteDiagramRecursiveAsync(Diagram diagram, CompileCancellationToken cancellationToken, bool preallocateAllVIs)
		{
			// Cancellation is checked before any rewriting so a cancelled compile leaves this
			// diagram untouched; the check inside the child loop returns quietly instead of
			// throwing.
			if (cancellationToken.IsCancellationRequested)
			{
				// stop processing
				CompileCanceledException.ThrowIt();
			}
			
			if (preallocateAllVIs)
			{
				SetAllVIsToPreallocate(diagram);
			}

			// Snapshot the loops first because each replacement adds a native loop and removes the
			// old one from diagram.Nodes while iterating.
			var timedLoopsToReplace = diagram.Nodes.OfType<TimedLoop>().ToArray();
			foreach (var timedLoop in timedLoopsToReplace)
			{
				// Timing information must be read before the border nodes are converted, since
				// conversion removes the timing source border node from the graph.
				var timingInfo = CaptureTimingSourceInfo(timedLoop.LeftTimingSourceBorderNode);
				var earProperties = TimedLoopEarClusterProperties.Create(timedLoop, timingInfo);
				var leftSetupProperties = new SourceModelIdCollection();
				var rightCleanupProperties = new SourceModelIdCollection();
				// Materialized because ReplaceWithAssociatedPrivateDataPropertyNodes removes each
				// border node from timedLoop.BorderNodes.
				var borderNodesToConvert = timedLoop.BorderNodes.Where(IsTimedLoopBuiltIn).ToArray();
				foreach (var borderNode in borderNodesToConvert)
				{
					ReplaceWithAssociatedPrivateDataPropertyNodes(borderNode, earProperties);
					// Input border nodes sit on the left edge, so their source identities go to
					// the left ear; all others go to the right ear.
					if (borderNode.Direction == Direction.Input)
					{
						leftSetupProperties.MergeWithInsertingAfter(borderNode.SourceModelIds);
					}
					else
					{
						rightCleanupProperties.MergeWithInsertingAfter(borderNode.SourceModelIds);
					}
				}
				// Border nodes are already gone here, so only the remaining contents and wiring
				// are carried over to the native loop.
				var nativeTimedLoop = ReplaceWithNativeTimedLoopUsingDropAndRewire(
					timedLoop, timingInfo, leftSetupProperties, rightCleanupProperties);
				// Must follow creation of the native loop, because the ear terminals only exist on
				// it; property nodes that received no items are removed during wiring.
				earProperties.WireToNativeTimedLoopEars(nativeTimedLoop);
			}
			// recursively do child diagrams
			foreach (var structure in diagram.Nodes.OfType<Structure>().ToArray())
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				// Structures are re-read after replacement, so native timed loops created above
				// are visited and their diagrams preallocate; once set, preallocation stays on for
				// every deeper diagram.
				await structure.Diagrams.ToArray().ForEachAsync(async d => await ExecuteDiagramRecursiveAsync(d, cancellationToken, preallocateAllVIs: structure is NativeTimedLoop || preallocateAllVIs));
			}
		}

		private static void SetAllVIsToPreallocate(Diagram diagram)
		{
			foreach (var methodCall in diagram.Nodes.OfType<MethodCall>())
			{
				methodCall.SetShouldPreallocate();
			}
		}

		private static NativeTimedLoopDefaultTimingSourceInfo CaptureTimingSourceInfo(
			TimingSourceBorderNode timingSource)
		{
			var sourceTerminal = timingSource.GetInputTerminalByName(
				TimingSourceTerminals.Source);
			var structureTerminal = timingSource.GetInputTerminalByName(
				TimingSourceTerminals.Structure);
			return new NativeTimedLoopDefaultTimingSourceInfo(
				isSourceWired: sourceTerminal.IsConnected,
				isStructureNameWired: structureTerminal.IsConnected,
				alarmName: timingSource.AlarmName,
				defaultSourceName: timingSource.DefaultTimingSourceName,
				defaultSourceType: timingSource.DefaultTimingSourceType);
		}

		internal static bool IsTimedLoopBuiltIn(Node node)
		{
			// Only these four border node kinds are folded into private data; other border nodes,
			// such as tunnels, stay on the loop.
			return node is TimingSourceBorderNode ||
				node is TimingStatisticsBorderNode ||
				node is ExecutionSystemBorderNode ||
				node is TimingErrorBorderNode;
		}

		/// <summary>
		/// Gathers up EarClusterProperties to useful read/write properties nodes.
		/// </summary>
		private class TimedLoopEarClusterProperties
		{
			#region Property Node List

			public PropertyNode LeftOuterProperties { get; private set; }

			public PropertyNode LeftInnerProperties { get; private set; }

			public PropertyNode RightInnerProperties { get; private set; }

			public PropertyNode RightOuterProperties { get; private set; }

			#endregion

			public static TimedLoopEarClusterProperties Create(Structure structure, NativeTimedLoopDefaultTimingSourceInfo defaultTimingInfo)
			{
				// Four nodes per loop: a write outside and a read inside on the left ear, a write
				// inside and a read outside on the right ear. The write nodes start from constant
				// default values so unwired fields keep their defaults.
				return new TimedLoopEarClusterProperties
				{
					LeftOuterProperties = CreateLeftOuterWriteNodeWithDefaultsConstant(structure.ParentDiagram, defaultTimingInfo),
					LeftInnerProperties = CreateReadNode(structure.Diagrams[0]),
					RightInnerProperties = CreateRightInnerWriteNodeWithDefaultsConstant(structure.Diagrams[0], defaultTimingInfo),
					RightOuterProperties = CreateReadNode(structure.ParentDiagram)
				};				
			}

			/// <summary>
			/// Source ids are copied before wiring because WireInputConfiguration and
			/// ConnectOutputUnbundleIfWired may remove the property node.
			/// </summary>
			public void WireToNativeTimedLoopEars(NativeTimedLoop loop)
			{
				CopySourceModelIdsToEar(LeftOuterProperties, loop.LeftEar.GetOuterTerminal(0));
				WireInputConfiguration(LeftOuterProperties, loop.LeftEar.GetOuterTerminal(0));
				CopySourceModelIdsToEar(LeftInnerProperties, loop.LeftEar.GetInnerTerminal(0, 0));
				ConnectOutputUnbundleIfWired(loop, LeftInnerProperties);

				CopySourceModelIdsToEar(RightInnerProperties, loop.RightEar.GetInnerTerminal(0, 0));
				WireInputConfiguration(RightInnerProperties, loop.RightEar.GetInnerTerminal(0, 0));
				CopySourceModelIdsToEar(RightOuterProperties, loop.RightEar.GetOuterTerminal(0));
				ConnectOutputUnbundleAndAddAutoErrorHandling(RightOuterProperties, loop);
			}

			private static void ConnectOutputUnbundleAndAddAutoErrorHandling(PropertyNode propertyNode, NativeTimedLoop loop)
			{
				// The error field is read only when no converted terminal already reads it, so at
				// most one error read exists and unread loop errors still reach automatic error
				// handling.
				if (!HasProperty(propertyNode, NativeTimedLoopPrivateData.ErrorFieldName))
				{
					// construct Auto Error Handler function node, use same connection technique as in TrueLoop decomposition
					var errorTerminal = AddPropertyItemForField(propertyNode, NIFieldAccessPolicies.ReadOnly,
						NativeTimedLoopPrivateData.ErrorFieldName);
					var autoErrorHandler = AutomaticErrorHandlerNode.Create(propertyNode.ParentDiagram, showErrors: true);
					WiringHelpers.WireTogether(errorTerminal.Terminal, autoErrorHandler.ErrorInputTerminal, SourceModelIdSource.NoSourceModelId);
					autoErrorHandler.SetSourceModelId(propertyNode.SourceModelIds);
				}
				// The right outer read node is always kept, since it now holds at least the error
				// item.
				WiringHelpers.WireTogether(loop.RightEar.GetOuterTerminal(0), propertyNode.InstanceInTerminal, SourceModelIdSource.NoSourceModelId);
			}

			private static PropertyItemTerminalWrapper AddPropertyItemForField(PropertyNode propertyNode,
				NIFieldAccessPolicies access, string fieldName)
			{
				return propertyNode.AddPropertyItem(access, NativeTimedLoopPrivateData.GetFieldType(fieldName), new [] { fieldName } );
			}

			private static bool HasProperty(PropertyNode propertyNode, string fieldName)
			{
				return MatchingPropertyItems(propertyNode, fieldName).Any();
			}

			private static EnumerableView<PropertyItemTerminalWrapper> MatchingPropertyItems(
				PropertyNode propertyNode, string fieldName)
			{
				var field = new PropertyPath(fieldName);
				return propertyNode.PropertyItems.Where(item => item.Property.Path.Equals(field));
			}

			private static void ConnectOutputUnbundleIfWired(NativeTimedLoop loop, PropertyNode properties)
			{
				// A read node with no items has nothing to unbundle, so it is dropped rather than
				// left dangling.
				if (properties.PropertyItems.Any())
				{
					WiringHelpers.WireTogether(loop.LeftEar.GetInnerTerminal(0, 0), properties.InstanceInTerminal, SourceModelIdSource.NoSourceModelId);
				}
				else
				{
					properties.RemoveFromGraphWithUnwire();
				}
			}

			private static void CopySourceModelIdsToEar(PropertyNode properties, Terminal earTerm)
			{
				// source model identity is set on ear nodes and it's termials
				// so decomposition node origins should be recorded there
				earTerm.ParentNode.MergeSourceModelIds(properties);
				earTerm.MergeSourceModelIds(properties);
			}

			private static void WireInputConfiguration(PropertyNode propertyNode, Terminal configTerminal)
			{
				// With items, the write node feeds the ear; without items, the node is removed and
				// its default constant is wired straight to the ear.
				if (propertyNode.PropertyItems.Any())
				{
					WiringHelpers.WireTogether(propertyNode.InstanceOutTerminal, configTerminal, SourceModelIdSource.NoSourceModelId);
				}
				else
				{
					// Captured before removal, because unwiring clears the connection to the
					// constant.
					var configTerm = propertyNode.InstanceInTerminal.GetImmediateSourceTerminal();
					// we're using the Instance terminals to wire together the ear configuration
					// tunnel, so we clear out logic for ownerless property node
					propertyNode.RemoveFromGraphWithUnwire();
					WiringHelpers.WireTogether(configTerm, configTerminal, SourceModelIdSource.NoSourceModelId);
				}
			}

			private static PropertyNode CreateLeftOuterWriteNodeWithDefaultsConstant(Diagram parentDiagram, NativeTimedLoopDefaultTimingSourceInfo defaultTimingInfo)
			{
				var defaultContents = NativeTimedLoopPrivateData.CreateLeftEarDefaultInput(defaultTimingInfo);
				return CreateWriteNodeWithDefaultDataConstant(parentDiagram, defaultContents.BuildValue());
			}

			private static PropertyNode CreateRightInnerWriteNodeWithDefaultsConstant(Diagram parentDiagram, NativeTimedLoopDefaultTimingSourceInfo defaultTimingInfo)
			{				
				var defaultContents = NativeTimedLoopPrivateData.CreateRightEarDefaultInput(defaultTimingInfo);
				return CreateWriteNodeWithDefaultDataConstant(parentDiagram, defaultContents.BuildValue());
			}

			private static PropertyNode CreateReadNode(Diagram parentDiagram)
			{
				// The final argument is false, as in the write node; which access the node gives
				// is set per field by AddPropertyItem.
				var readNode = PropertyNode.Create(parentDiagram, NativeTimedLoopPrivateData.Type, false);
				BorderNodeDecompositionHelpers.MarkAsPartOfDecomposedBorderNode(readNode);
				return readNode;
			}

			private static PropertyNode CreateWriteNodeWithDefaultDataConstant(Diagram parentDiagram, object data)
			{
				var writeNode = PropertyNode.Create(parentDiagram, NativeTimedLoopPrivateData.Type, false);
				// The constant is typed as the whole private data so every field has a defined
				// initial value.
				var constantNode = Constant.Create(parentDiagram, data, NativeTimedLoopPrivateData.Type);
				WiringHelpers.WireTogether(constantNode.OutputTerminal, writeNode.InstanceInTerminal, SourceModelIdSource.NoSourceModelId);
				BorderNodeDecompositionHelpers.MarkAsPartOfDecomposedBorderNode(writeNode);
				BorderNodeDecompositionHelpers.MarkAsPartOfDecomposedBorderNode(constantNode);
				return writeNode;
			}
		}

		private static void ReplaceWithAssociatedPrivateDataPropertyNodes(BorderNode borderNode, TimedLoopEarClusterProperties earProperties)
		{
			// bundle node for properties to be written to ear input
			PropertyNode writeBundle = borderNode.Direction == Direction.Input ?
				earProperties.LeftOuterProperties : earProperties.RightInnerProperties;
			// bundle node for properties to be read from ear output
			PropertyNode readBundle = borderNode.Direction == Direction.Input ?
				earProperties.LeftInnerProperties : earProperties.RightOuterProperties;
			// Unconnected terminals get no property item, so their fields keep the constant
			// defaults.
			foreach (var terminal in borderNode.Terminals.Where(Terminal.IsConnectedPredicate))
			{
				// A border terminal that takes data from the diagram becomes a write-only field;
				// one that gives data becomes a read-only field.
				RewireBorderNodeTerminalToAssociatedPrivateDataPropertyNode(terminal, terminal.IsInput ?
					writeBundle : readBundle);
			}

			// Both bundles record the border node's identity so diagnostics map back to it even
			// when only one side is used.
			writeBundle.MergeSourceModelIds(borderNode);
			readBundle.MergeSourceModelIds(borderNode);
			borderNode.RemoveFromGraphWithUnwire();
		}

		private static void RewireBorderNodeTerminalToAssociatedPrivateDataPropertyNode(Terminal terminal, PropertyNode bundleNode)
		{
			// Border terminal names are translated to private data field names; the field type
			// comes from the private data definition, not the old terminal.
			var privateDataFieldName = TimedLoopSourceToNativeDfir.GetNativeFieldName(terminal.Name);
			var inOutMode = terminal.Direction == Direction.Input ?
				NIFieldAccessPolicies.WriteOnly : NIFieldAccessPolicies.ReadOnly;
			// add the property items
			var propertyTerminal = bundleNode.AddPropertyItem(inOutMode,
				NativeTimedLoopPrivateData.GetFieldType(privateDataFieldName), new PropertyPath(privateDataFieldName));
			// update a copy of source model identity to the property node access
			propertyTerminal.Terminal.SetSourceModelId(terminal.SourceModelIds);
			// Moves the existing wire from the border terminal to the new property item.
			terminal.ConnectedTerminal.ConnectTo(propertyTerminal.Terminal);
		}

		private NativeTimedLoop ReplaceWithNativeTimedLoopUsingDropAndRewire(Loop loopToReplace, NativeTimedLoopDefaultTimingSourceInfo timingInfo, 
			SourceModelIdCollection leftSourceModelIds, SourceModelIdCollection rightSourceModelIds)
		{
			var copyInfo = new NodeCopyInfo();
			// The copy info maps old diagrams and terminals to their counterparts on the new loop
			// and drives every later rewiring step.
			var nativeTimedLoop = NativeTimedLoop.CreateFromLoopWithoutCopyingContents(loopToReplace, loopToReplace.ParentDiagram, copyInfo, timingInfo);
			foreach (var oldLeftDiagram in loopToReplace.Diagrams)
			{	
				MoveContentsToMappedDiagramAndReconnect(oldLeftDiagram, copyInfo);
			}
			// Outer wiring is reconnected only after the contents have moved, so inner endpoints
			// already exist on the new loop.
			ConnectMappedOuterTerminalsToInputs(loopToReplace, copyInfo);
			CopyOrderConnections(loopToReplace, nativeTimedLoop);
			nativeTimedLoop.LeftEar.SetSourceModelIdsForNodeAndTerminals(leftSourceModelIds);
			nativeTimedLoop.RightEar.SetSourceModelIdsForNodeAndTerminals(rightSourceModelIds);
			// The old loop is removed last, after its contents, wires and order connections have
			// been transferred.
			loopToReplace.RemoveFromGraphWithUnwire();
			return nativeTimedLoop;
		}

		private static void CopyOrderConnections(Loop loopToReplace, NativeTimedLoop nativeTimedLoop)
		{
			foreach (var upstreamNode in loopToReplace.OrderUpstreamNodes)
			{
				Node.CreateOrderConnection(upstreamNode, nativeTimedLoop);
			}
			foreach (var downstreamNode in loopToReplace.OrderDownstreamNodes)
			{
				Node.CreateOrderConnection(nativeTimedLoop, downstreamNode);
			}
		}

		private static void ConnectMappedOuterTerminalsToInputs(Loop oldLoop, NodeCopyInfo oldToNewCopyInfo)
		{
			foreach (var oldOuterTerminal in oldLoop.Terminals)
			{
				// Every old loop terminal has a mapping, but only connected ones are rewired.
				var newInnerTerminal = oldToNewCopyInfo.GetMappingFor(oldOuterTerminal);
				if (oldOuterTerminal.IsConnected)
				{
					// this will collapse the two Dfos nicely into one
					// can't use the range WireTo since the outerborders
					// are new in this loop and hence don't have bundle
					// nodes attached (the range WireTo calls the
					// wrapper extension point for tunnel fanout).
					// The drag wire uses directive optimization to
					// automatically create bundle nodes without the
					// need to call extension points
					oldOuterTerminal.ConnectedTerminal.ConnectTo(newInnerTerminal);
				}
			}
		}

		private static void MoveContentsToMappedDiagramAndReconnect(Diagram oldDiagram, NodeCopyInfo oldToNewCopyInfo)
		{
			// make current diagram a todo list
			var allChildrenReaderCompatTodoList = new NodeGroup();
			oldDiagram.Nodes.ForEach(allChildrenReaderCompatTodoList.AddNode);
			var newDiagramForChildren = (Diagram)oldToNewCopyInfo.GetMappingFor(oldDiagram);

			// move all the nodes into the children loops 
			var disconnectedTerminals = new Dictionary<Terminal, Terminal>();
			var orderConnections = new HashSet<OrderConnection>();
			// Connections crossing the moved group are recorded in disconnectedTerminals so they
			// can be restored to the new loop's terminals.
			newDiagramForChildren.DisconnectAndMove(allChildrenReaderCompatTodoList, disconnectedTerminals, orderConnections);
			// map current inner terminal to existing mapped terminal
			foreach (var perimeterTerminal in allChildrenReaderCompatTodoList.PerimeterTerminals)
			{
				// Perimeter terminals that were not disconnected had no wire crossing the loop
				// boundary and need no reconnection.
				if (!disconnectedTerminals.TryGetValue(perimeterTerminal, out var connectedInnerTerminal))
				{
					continue;
				}
				var mappedOuterTerminal = oldToNewCopyInfo.GetMappingFor(connectedInnerTerminal);
				mappedOuterTerminal.ConnectTo(perimeterTerminal);
			}
		}
	}
}
