using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.NativeTarget.EventTracing;
using NationalInstruments.Restricted.NativeTarget.Runtime;
using NationalInstruments.SourceModel;
using NationalInstruments.Verification;
using Diagram = NationalInstruments.SourceModel.Diagramming.Diagram;
using Element = NationalInstruments.SourceModel.Element;
using Node = NationalInstruments.SourceModel.Diagramming.Node;
using Structure = NationalInstruments.SourceModel.Diagramming.Structure;
using DfirStructure = NationalInstruments.Dfir.Structure;


namespace NationalInstruments.Restricted.NativeTarget
{
    /// <summary>
    /// Base (native) debugger implementation
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The class has lot of dependencies and thus lot of using statements necessary.")]
    [SuppressMessage("Nitpick", "CSE0003:Use expression bodied members", Justification = "Making things look like properties and methods actually belong in error prone. Not converting them.")]
    public abstract class NativeDebugVI : Disposable, IAggregatableDebuggable, IDebuggableFunction, IHighLevelDebugger
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="executableFunction">The machine function being debugged</param>
        protected NativeDebugVI(NativeTopLevelPanelExecutable executableFunction)
        {
            NativeTargetEventSource.Log.NativeDebugVICreated(executableFunction);

            Verifier.VerifyArgumentIsNotNull(executableFunction, nameof(executableFunction));

            _executableFunction = executableFunction;

            NativeExecutableFunction.ExecutionStateChangedFromExecutable += OnExecutionStateChangedFromExecutable;
            NativeExecutableFunction.CurrentSimpleExecutionStateChanging += OnSimpleStateChanging;
        }

        private void OnSimpleStateChanging(object sender, CurrentStateChangedEventArgs<ISimpleExecutionState> e)
        {
            // Only the move to idle matters here; this is raised before the state change
            // completes, so cleanup happens ahead of disposal.
            if (e.NewExecutionState.IsIdle())
            {
                OnExecutableStopping();
            }
        }

        /// <summary>
        /// Called when the NativeDebugVI detects that the executable will be stopping soon.
        /// </summary>
        /// <remarks>
        /// This notification happens prior to final cleanup and disposal
        /// of the debugger due to the VI stopping. It is useful for ensuring that
        /// the front panel and debugger are not running when the VI completes, especially
        /// with unobservable/unwatchable VIs like Condition-IDT-VIs. If the debugger, execution
        /// highlighting, or halted operations are still running on what is an "unwatchable" instance,
        /// the code can hang in a manner that code lifted from watchable equivalents wouldn't
        /// predict.
        /// </remarks>
        protected virtual void OnExecutableStopping()
        {
            // Outstanding highlight args are invalidated before the executable goes idle so that
            // no highlighting handshake is left waiting on a stopped executable.
            InvalidateAllOutstandingHighlightExecutionArgs();
        }

        /// <summary>
        /// Determines if the specified state transition tells us that the VI just stopped running.
        /// </summary>
        protected static bool HasStoppedRunning(IDetailedExecutionState oldState, IDetailedExecutionState newState)
        {
            return oldState.IsRunning() && !newState.IsRunning();
        }

        /// <summary>
        /// Event sink for the VI ExecutionStateChanged event.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnExecutionStateChangedFromExecutable(object sender, DetailedExecutionStateChangedEventArgs e)
        {
            // State change notifications can arrive after disposal; the derived handler must not
            // run on a disposed debugger.
            if (IsDisposed)
            {
                return;
            }
            OnExecutionStateChangedFromExecutableCore(sender, e);
        }

        private readonly NativeTopLevelPanelExecutable _executableFunction;

        /// <summary>
        /// The executable being debugged.
        /// </summary>
        protected NativeTopLevelPanelExecutable NativeExecutableFunction
        {
            get
            {
                return _executableFunction;
            }
        }

        /// <summary>
        /// Raised when execution state of the debugged executable changes.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">contains information about the event's data</param>
        // Currently event handlers would never acquire a model lock so it is safe to not do so in this case.
        protected abstract void OnExecutionStateChangedFromExecutableCore(object sender, DetailedExecutionStateChangedEventArgs e);

        /// <summary>
        /// Chokepoint for getting from pendingNode identifier to precedent node identifier
        /// </summary>
        /// <param name="nodeIdentifier">the identifier for the node to start from.</param>
        /// <returns>an identifier representing the node before <paramref name="nodeIdentifier"/> in executable</returns>
        protected abstract string DoGetPrecedentNode(string nodeIdentifier);
        /// <summary>
        /// Abstraction of access to debug state
        /// </summary>
        /// <param name="value">the new debugState</param>
        protected abstract void DoSetCurrentDebugState(DebugState value);
        /// <summary>
        /// Abstraction of access to debug state
        /// </summary>
        /// <returns>the current debug state</returns>
        protected abstract DebugState DoGetCurrentDebugState();
        /// <summary>
        /// Abstraction of access to IsPaused
        /// </summary>
        /// <returns>whether the Native VI is paused or not.</returns>
        protected abstract bool IsPausedCore();
        /// <summary>
        /// Abstraction of access to CurrentDetailedExecutionState
        /// </summary>
        /// <returns>the current execution state of the executable, as known by the debugger</returns>
        protected abstract IDetailedExecutionState CurrentDetailedExecutionStateCore();
        /// <summary>
        /// Abstraction of access to EnableRetainWireValues
        /// </summary>
        protected abstract void EnableRetainWireValuesCore();
        /// <summary>
        /// Abstraction of access to DisableRetainWireValues
        /// </summary>
        protected abstract void DisableRetainWireValuesCore();
        /// <summary>
        /// StepOut which worked for Native Frame structures and native subroutines.
        /// </summary>
        protected abstract void DoForceStepOut();
        /// <summary>
        /// Abstraction of access to PendingNodes
        /// </summary>
        /// <returns>a string indicating what node or set of nodes is next to execute</returns>
        protected abstract string DoGetPendingNode();
        /// <summary>
        /// Abstraction of access to GetImmediateCaller
        /// </summary>
        /// <returns>an element representing where the VI stopped.</returns>
        protected abstract CallStackRuntimeElement DoGetImmediateCaller();
        /// <summary>
        /// Abstraction of access to GetCallStack
        /// </summary>
        /// <returns>the compiler representation for the callstack</returns>
        protected abstract IReadOnlyList<CallStackRuntimeElement> DoGetCallStack();
        /// <summary>
        /// Abstraction of access to PauseWhenPossible
        /// </summary>
        protected abstract void DoPauseWhenPossible();

        /// <summary>
        /// Abstraction of access to Resume
        /// </summary>
        protected abstract void DoResume();
        /// <summary>
        /// Whacked out hack to make step-into work w/out using breakpoints
        /// </summary>
        protected abstract void DoStepInHack();
        /// <summary>
        /// Whacked out hack to make step-over work w/out using breakpoints
        /// </summary>
        protected abstract void DoStepOverHack();
        /// <summary>
        /// Abstraction of access to AddProbe
        /// </summary>
        /// <param name="node">the identifier for the node to act upon</param>
        /// <returns>a "cookie" representing enough debugger state to allow %RemoveProbe to work</returns>
        protected abstract string AddProbeCore(string node);
        /// <summary>
        /// Abstraction of access to RemoveProbe
        /// </summary>
        /// <param name="node">the identifier for the node to act upon</param>
        /// <returns>a "cookie" representing enough debugger state to allow %AddProbe to work</returns>
        protected abstract string RemoveProbeCore(string node);
        /// <summary>
        /// Abstraction of access to SetBreakpoint
        /// </summary>
        /// <param name="locationIdentifier">a string identifying the location where we would like a breakpoint</param>
        /// <returns>a "cookie" representing enough debugger state to allow %ClearBreakpoint to work</returns>
        protected abstract Task<string> SetBreakpointCoreAsync(string locationIdentifier);
        /// <summary>
        /// Abstraction of access to ClearBreakpoint
        /// </summary>
        /// <param name="locationIdentifier">a string identifying the location of a breakpoint</param>
        /// <returns>a "cookie" representing enough debugger state to allow %SetBreakpoint to work</returns>
        protected abstract Task<string> ClearBreakpointCoreAsync(string locationIdentifier);
        /// <summary>
        /// Turn execution highlighting on or off.
        /// </summary>
        /// <param name="isSet">if true, turn execution highlighting on; if false, turn it off</param>
        protected abstract void DoSetExecutionHighlighting(bool isSet);
        /// <summary>
        /// Clears single-step debugging bit for given node
        /// </summary>
        /// <param name="nodeIdentifier">an identifier for the node from which we must clear the break.</param>
        protected abstract void DoClearSingleSteppingFlag(string nodeIdentifier);
        /// <summary>
        /// Sets a temporary breakpoint for the VI's caller.
        /// </summary>
        protected abstract void DoSetCallerTempBreakpoint();
        /// <summary>
        /// Continue execution & clear the temporary breakpoint for the VI's caller.
        /// </summary>
        /// <param name="nodeIdentifier">an identifier for the node</param>
        protected abstract void DoRunAndPause(string nodeIdentifier);

        /// <summary>
        /// Called when highlighting finished
        /// </summary>
        /// <param name="finishedHighlightingOpaqueCookieArg">the opaque cookie that was passed to us in the NativeHighlightExecutionStartingEventArgs</param>
        protected abstract void DoFinishedHighlighting(UInt32 finishedHighlightingOpaqueCookieArg);
        // IDebugger Implementation

        #region IDebugger Implementation

        // The receiver of the debug event is not supposed to keep the debug event's buffer
        // after the event: the buffer can disappear/become invalid at any time.
        // Hence, we must keep SignalsDataInfo as well only until %FinishedHighlighting is called.
        private readonly List<NativeExecutionPausedForHighlightExecutionEventArgs> _listOutstandingHilightExecutionArgs =
            new List<NativeExecutionPausedForHighlightExecutionEventArgs>();

        // Holds values for signals types known to be part of the debugging API.
        private readonly ProbeDataTable _probeDataTable = new ProbeDataTable();

        private LazyInitEventSubscriberList<CurrentStateChangedEventArgs<IDetailedExecutionState>>
             _currentDetailedExecutionStateChangedEventSubscriberList =
                  new LazyInitEventSubscriberList<CurrentStateChangedEventArgs<IDetailedExecutionState>>();

        #region IAggregatableDebuggable Members

        /// <summary>
        /// Pause executable.
        /// </summary>
        /// <param name="fellowDebugger">the fellow debugger that raised the event</param>
        /// <param name="reason">why the execution state change occurred</param>
        /// <remarks>
        /// fellowDebugger can be null; don't call a method on it without verifying it's
        /// non-null first!
        /// </remarks>
        public void OnAggregatedItemPaused(IAggregatableDebuggable fellowDebugger, ExecutionStateChangeReason reason)
        {
            // A pause raised by this debugger is not repeated; other debuggers in the aggregate
            // pause this one too. fellowDebugger may be null.
            if (fellowDebugger != this)
            {
                DoPauseWhenPossible();
            }
        }
        #endregion

        // Duplicates DebuggingCommonBackEndBase.ResolveDebugOverride.
        private static IOverrideDebugging ResolveDebugOverride(Content modelNode)
        {
            IOverrideDebugging overrideDebugging = modelNode as IOverrideDebugging;
            if (overrideDebugging == null && modelNode != null)
            {
                overrideDebugging = modelNode.Definition as IOverrideDebugging;
            }
            return overrideDebugging;
        }

        private static ExtendedQualifiedName PendingNodeToQualifiedName(Content modelNode, string pendingNode)
        {
            if (String.IsNullOrEmpty(pendingNode))
            {
                return ExtendedQualifiedName.Empty;
            }
            // A pending node is "id" or "id#subpart"; for example, "A1#3" gives subpart "3", and
            // without '#' the subpart is null.
            string[] parts = pendingNode.Split(new[] { '#' });
            string subpart = parts.Length > 1 ? parts[1] : null;
            return modelNode.ElementServices.ReferencingEnvoy.CreateSubContentExtendedQualifiedName(modelNode.Identifier, subpart);
        }

        /// <summary>
        /// Determine whether entering <paramref name="modelNode"/>'s diagram if
        /// it's a network node, or its block, if it's a iteration
        /// terminal, or its node diagram if it's a loop
        /// tunnel, is important.
        /// </summary>
        /// <param name="modelNode">source model node contemplated for entry</param>
        /// <returns>true if entering the tunnel's block diagram is important</returns>
        /// <remarks>Strongly sadden by being broken, and removing a layer of abstractions, as in ICustomDebugging</remarks>
        protected virtual bool CanStepIntoNode(Content modelNode)
        {
            IOverrideDebugging overrideDebugging = ResolveDebugOverride(modelNode);

            return (modelNode is Structure) || // e.g., for loops, case structure, sequence structure.
                (modelNode is MethodCall) || // e.g., invoke nodes -- for step-into VI in the deployment.
                   (overrideDebugging != null && overrideDebugging.CanStepIn(PendingNodeToQualifiedName(modelNode, PendingNodes)));
        }

        /// <summary>
        /// Translate a client IDT ID string into the corresponding Content.
        /// </summary>
        /// <param name="definition">a definition</param>
        /// <param name="identifier">a client IDT ID as a string</param>
        /// <returns>the corresponding IDT, if it exists; otherwise, null</returns>
        private static Content GetModelConnectableFromIdentifier(Definition definition, string identifier)
        {
            Content c;
            // Any "#subpart" suffix is dropped because the identifier dictionary is keyed only by
            // content id; an unknown id yields null.
            string formattedIdentifier = identifier.Split('#')[0];
            definition.TransactionRecruiter.IdentifierDictionary.TryGetValue(new ContentId(formattedIdentifier),
                out c);
            return c;
        }

        private void ClearSingleStepDebugFlagDiagramRecurse(Diagram modelDiagram)
        {
            SourceModelIdCollection collection = new SourceModelIdCollection(
                modelDiagram.CreateExtendedQualifiedName());
            DoClearSingleSteppingFlag(collection.ConvertToFlattenedString());

            foreach (Element element in modelDiagram.Components)
            {
                Connectable connectable = element as Connectable;
                if (connectable != null)
                {
                    ClearSingleStepDebugFlagRecurse(connectable);
                }
            }
        }

        private void ClearSingleStepDebugFlagRecurse(Connectable modelNode)
        {
            SourceModelIdCollection collection = new SourceModelIdCollection(modelNode.CreateExtendedQualifiedName());
            DoClearSingleSteppingFlag(collection.ConvertToFlattenedString());
            IOverrideDebugging overrideDebugging = ResolveDebugOverride(modelNode);
            if (overrideDebugging != null)
            {
                ClearSingleStepDebugFlagFromEnumerable(overrideDebugging.AllDebugIds());
            }
            else
            {
                Structure structure = modelNode as Structure;
                if (structure == null)
                {
                    return;
                }
                foreach (NestedDiagram diagram in structure.NestedDiagrams)
                {
                    ClearSingleStepDebugFlagDiagramRecurse(diagram);
                }
            }
        }

        private void ClearSingleStepDebugFlagFromStructureContents(Content modelNode)
        {
            Structure structOwner = modelNode as Structure;
            if (structOwner == null)
            {
                return;
            }
            foreach (NestedDiagram diagram in structOwner.NestedDiagrams)
            {
                ClearSingleStepDebugFlagDiagramRecurse(diagram);
            }
        }

        private void ClearSingleStepDebugFlagFromEnumerable(IEnumerable<ExtendedQualifiedName> nodesToSkip)
        {
            if (nodesToSkip == null)
            {
                return;
            }
            foreach (ExtendedQualifiedName id in nodesToSkip)
            {
                SourceModelIdCollection collection = new SourceModelIdCollection(id);
                DoClearSingleSteppingFlag(collection.ConvertToFlattenedString());
            }
        }

        private static bool IsLastNodeInVI(Content modelNode)
        {
            // The root diagram as pending node means the VI is about to finish, so there is
            // nothing left to step into, over or out of.
            return (modelNode is RootDiagram);
        }

        private Content GetPendingNodeIfSteppable(Definition defintion)
        {
            if (!IsPaused)
            {
                return null;
            }
            string pendingNode = PendingNodes;
            if (String.IsNullOrEmpty(pendingNode))
            {
                // Step-into/over/out is only possible when a there is a pending node.
                return null;
            }

            // Look up a model Content for the supplied node identifier
            Content modelNode = GetModelConnectableFromIdentifier(defintion, pendingNode);
            if (IsLastNodeInVI(modelNode))
            {
                return null;
            }
            return modelNode;
        }

        #region IDebuggableFunction Members

        /// <inheritDoc/>
        public bool CanStepIn(Definition self)
        {
            Definition definition = self;
            // An idle VI that is not running as top level reports true so that step-into can be
            // used to start it.
            if (!_executableFunction.IsRunInProgressAsTopLevel &&
                _executableFunction.CurrentSimpleExecutionState.IsIdle())
            {
                // an odd implementation choice -- return true for an idle VI.
                return true;
            }

            // Null when not paused, when there is no pending node, or when the pending node is the
            // root diagram.
            Content modelNode = GetPendingNodeIfSteppable(definition);
            if (modelNode == null)
            {
                return false;
            }
            return CanStepIntoNode(modelNode);
        }

        /// <inheritDoc/>
        public void PrepareForStepIn(Definition self)
        {
        }

        /// <inheritDoc/>
        /// <remarks>This happens for every VI in the call-chain.</remarks>
        public void StepIn(Definition self)
        {
            Definition definition = self;
            string pendingNode = PendingNodes;
            if (String.IsNullOrEmpty(pendingNode))
            {
                // Step-into/over/out is only possible when a there is a pending node.
                return;
            }

            Content modelNode = GetModelConnectableFromIdentifier(definition, pendingNode);
            if (CanStepIntoNode(modelNode))
            {
                // Implement StepInto.
                IOverrideDebugging overrideDebugging = ResolveDebugOverride(modelNode);
                if (overrideDebugging != null)
                {
                    // Clear the debug trap on nodes to be skipped
                    IEnumerable<ExtendedQualifiedName> nodesToSkip = overrideDebugging.StepIn(PendingNodeToQualifiedName(modelNode, PendingNodes));
                    ClearSingleStepDebugFlagFromEnumerable(nodesToSkip);
                }

                // This is a total hack
                StepInHack();
            }
        }

        /// <inheritDoc/>
        public bool CanStepOver(Definition self)
        {
            Definition definition = self;
            Content node = GetPendingNodeIfSteppable(definition);
            // node can be null here; ResolveDebugOverride returns null for null, so the result
            // falls back to false.
            IOverrideDebugging overrideDebugging = ResolveDebugOverride(node);
            if (overrideDebugging != null)
            {
                return overrideDebugging.CanStepOver(PendingNodeToQualifiedName(node, PendingNodes));
            }
            return node != null;
        }

        /// <inheritDoc/>
        public void PrepareForStepOver(Definition self)
        {
        }

        /// <inheritDoc/>
        public void StepOver(Definition self)
        {
            Definition definition = self;
            string pendingNode = PendingNodes;

            if (String.IsNullOrEmpty(pendingNode))
            {
                // Step-into/over/out is only possible when a there is a pending node.
                return;
            }
            using (definition.AcquireModelReadLock())
            {
                // Implement StepOver.
                Content modelNode = GetModelConnectableFromIdentifier(definition, pendingNode);
                IOverrideDebugging overrideDebugging = ResolveDebugOverride(modelNode);
                if (overrideDebugging != null)
                {
                    // Clear the debug trap on nodes to be skipped
                    ExtendedQualifiedName id = PendingNodeToQualifiedName(modelNode, pendingNode);
                    IEnumerable<ExtendedQualifiedName> nodesToSkip = overrideDebugging.StepOver(id);
                    ClearSingleStepDebugFlagFromEnumerable(nodesToSkip);
                }
                else if (modelNode is Structure)
                {
                    ClearSingleStepDebugFlagFromStructureContents(modelNode);
                }
                else if (modelNode is ISequentialMultipleFrameStructure)
                {
                    Structure structIDResolver = modelNode.Owner as Structure;
                    if (structIDResolver != null)
                    {
                        // Beware, the right hand side of these tests is possibly null.
                        // Failing to protect against that would render things unbreakpointable.
                        if (!structIDResolver.IsLastNestedDiagram(modelNode as NestedDiagram))
                        {
                            // Before the last frame only the owning structure's trap is cleared;
                            // at the last frame the whole structure is cleared recursively so the
                            // step leaves it.
                            SourceModelIdCollection collection = new SourceModelIdCollection(structIDResolver.CreateExtendedQualifiedName());
                            DoClearSingleSteppingFlag(collection.ConvertToFlattenedString());
                        }
                        else
                        {
                            ClearSingleStepDebugFlagRecurse(structIDResolver);
                        }
                    }
                }
            }

            // This is a total hack
            StepOverHack();
        }

        /// <inheritDoc/>
        public bool CanStepOut(Definition self, int levels)
        {
            if (!IsPaused)
            {
                return false;
            }
            Definition definition = self;
            Content node = GetPendingNodeIfSteppable(definition);
            // A direct cast is used here, not ResolveDebugOverride, so an override on the node's
            // definition is not consulted.
            IOverrideDebugging overrideDebugging = node as IOverrideDebugging;
            if (overrideDebugging != null)
            {
                return overrideDebugging.CanStepOut(PendingNodeToQualifiedName(node, PendingNodes), levels);
            }
            return !String.IsNullOrEmpty(PendingNodes);
        }

        /// <inheritDoc/>
        public void PrepareForStepOut(Definition self)
        {
        }

        /// <inheritDoc/>
        public void StepOut(Definition self, int levels)
        {
            Definition definition = self;
            string pendingNode = PendingNodes;
            if (String.IsNullOrEmpty(pendingNode))
            {
                // Step-into/over/out is only possible when a there is a pending node.
                return;
            }

            // Implement StepOut.

            Content modelNode = GetModelConnectableFromIdentifier(definition, pendingNode);
            string locationToBreakOn = null;
            if (modelNode != null)
            {
                using (modelNode.AcquireModelReadLock())
                {
                    IOverrideDebugging overrideDebugging = ResolveDebugOverride(modelNode);
                    ExtendedQualifiedName id = PendingNodeToQualifiedName(modelNode, pendingNode);
                    if (overrideDebugging != null && overrideDebugging.CanStepOut(id, levels))
                    {
                        ExtendedQualifiedName potentialId = overrideDebugging.StepOut(id, levels);
                        if (!potentialId.IsEmpty)
                        {
                            SourceModelIdCollection collection = new SourceModelIdCollection(potentialId);
                            // The override names a node to step out to; execution breaks on the
                            // node before it, so that node is pending when the pause happens.
                            locationToBreakOn = DoGetPrecedentNode(collection.ConvertToFlattenedString());
                        }
                    }
                    else if (modelNode is Diagram)
                    {
                        Node owner = modelNode.Owner as Node;
                        if (owner != null)
                        {
                            string ownerID = new SourceModelIdCollection(owner.CreateExtendedQualifiedName()).ConvertToFlattenedString();
                            // When paused on a diagram, stepping out breaks on the node that owns
                            // that diagram.
                            locationToBreakOn = ownerID;
                        }
                    }
                    else
                    {
                        // Assumes every non-diagram pending node has a Content owner; otherwise
                        // this cast throws.
                        Content content = (Content)modelNode.Owner;
                        ExtendedQualifiedName ownerId = content.ElementServices.ReferencingEnvoy.CreateContentExtendedQualifiedName(content.Identifier);
                        SourceModelIdCollection ownerIdCollection = new SourceModelIdCollection(ownerId);
                        locationToBreakOn = DoGetPrecedentNode(ownerIdCollection.ConvertToFlattenedString());
                    }
                }
            }

            // A null location with a caller temp breakpoint makes RunAndPause stop in the caller;
            // when modelNode is null no caller breakpoint is set.
            if (String.IsNullOrEmpty(locationToBreakOn) && modelNode != null)
            {
                // Could not find a precedent node, just set a temp breakpoint on the caller.
                DoSetCallerTempBreakpoint();
                locationToBreakOn = null;
            }

            // else - pass locationToBreakOn into %RunAndPause, which will take care of this.
            DoRunAndPause(locationToBreakOn);
        }

        /// <inheritDoc/>
        public void StepOutHack(int levels)
        {
            DoSetCallerTempBreakpoint();
            DoRunAndPause(null);
        }


        #endregion

        #endregion


        #region IBasicDebugger Members

        /// <summary>
        /// Occurs when an event about to be emitted by the native debugging layer fails to get codegen's attention.
        /// </summary>
        /// <remarks>
        /// This event exists to satisfy the requirement that an incoming event be boxed before adding it to the event queue.
        /// Clients should handle the event by placing their post-event data in
        /// <paramref name="futureEventArgs"/> to be emitted along with the original event (to whose EventArgs
        /// it must point). When their work is done, the pre-event sink must call it's MessageReceivedForEvent function
        /// to tell the debugging layer that work is done.
        /// </remarks>
        public event EventHandler<AboutToEmitDebugEventEventArgs> AboutToEmitDebugEvent;

        /// <summary>
        /// Emit the about-to-emit-debug-event event.
        /// </summary>
        protected void EmitAboutToEmitDebugEventEvents(EventArgs futureEventArgs)
        {
            this.ThrowIfDisposed();

            var eventHandler = this.AboutToEmitDebugEvent;
            if (eventHandler != null)
            {
                ManualResetEvent allHandlersReady = new ManualResetEvent(false);

                SimpleDebuggingPreEventBookkeeper
                    bookkeeper = new SimpleDebuggingPreEventBookkeeper(() => allHandlersReady.Set());
                var aboutToEmitDebugEvent_Args = new AboutToEmitDebugEventEventArgs
                    (futureEventArgs, bookkeeper);

                // The extra expected-done count held by this method keeps the count from reaching
                // zero while handlers are still being invoked; DoneHandlingPreEvent below releases
                // it.
                bookkeeper.IncrementExpectedDoneMessagesCount();
                eventHandler(this, aboutToEmitDebugEvent_Args);
                bookkeeper.DoneHandlingPreEvent();
                // Blocks the calling thread until every handler has reported done; the bookkeeper
                // was pre-incremented once so the callback cannot fire before all handlers are
                // called and this method has added its own done message.
                allHandlersReady.WaitOne();
            }
        }

        /// <inheritDoc/>
        public event EventHandler<BreakpointHitEventArgs> BreakpointHit;

        /// <summary>
        /// Fire the BreakpointHit event, usually as a result of the
        /// native debugging layer raising a breakpoint-hit event.
        /// </summary>
        /// <param name="args">event data, if any</param>
        public void OnShowNode(BreakpointHitEventArgs args)
        {
            NativeTargetEventSource.Log.OnShowNode(args, _executableFunction);

            this.ThrowIfDisposed();

            EmitAboutToEmitDebugEventEvents(args);

            EventHandler<BreakpointHitEventArgs> eventHandler = BreakpointHit;
            if (eventHandler != null)
            {
                eventHandler(this, args);
            }
        }
        #endregion

        #region IHighLevelDebugger Members

        /// <summary>
        /// A custom event handler.
        /// </summary>
        public event EventHandler<ExecutionPausedForHighlightExecutionEventArgs> ExecutionPausedForHighlightExecution;

        /// <summary>
        /// Fire the ProbeDataAvailable event, usually as a result of the
        /// native debugging layer reporting new probe data.
        /// </summary>
        /// <param name="signalId">the probe from which we got data.</param>
        /// <param name="cloneNumber">the reentrant-clone identifier</param>
        /// <param name="buffer">the actual data value buffer</param>
        /// <param name="bufferType">the type of the data value buffer</param>
        public void OnProbeDataAvailable(string signalId, int cloneNumber, NativeDataBuffer buffer,
            NativeDataType bufferType)
        {
            NativeTargetEventSource.Log.OnProbeDataAvailable(_executableFunction, signalId);

            this.ThrowIfDisposed();

            CheckCloneNumberInvariant(cloneNumber);

            _probeDataTable.OnProbeDataAvailable(signalId, buffer);

            EventHandler<ProbeHitEventArgs> eventHandler = ProbeDataAvailable;

            if (eventHandler != null)
            {
                eventHandler(this, new NativeProbeHitEventArgs(signalId, cloneNumber, buffer, bufferType));
            }
        }

        private int? _cloneNumber;

        private void CheckCloneNumberInvariant(int cloneNumber)
        {
            // The first clone number seen is recorded; every later one must match it, so a
            // debugger instance serves a single reentrant clone.
            if (!_cloneNumber.HasValue)
            {
                if (cloneNumber < 0)
                {
                    Log.ReportError(193316159, string.Format("CloneNumber: {0} should never be less than 0. ", cloneNumber));
                }
                _cloneNumber = cloneNumber;
                return;
            }
            if (cloneNumber != _cloneNumber)
            {
                Log.ReportError(2043314396, string.Format("Expected clone number: {0}. Actual clone number: {1}.", _cloneNumber,
                    cloneNumber));
            }
        }

        /// <inheritDoc/>
        public void OnStartHighlighting(ISignalsDataInfo signalsDataInfo, UInt32 finishedHighlightingOpaqueCookieArg)
        {
            NativeTargetEventSource.Log.OnStartHighlighting(_executableFunction);

            this.ThrowIfDisposed();

            if (!_executionHighlighting)
            {
                Log.ReportError(2836321841,
                    "Execution highlighting is not enabled, why are we getting StartHighlighting events?");
            }

            // It's not going to happen unless the event handlers get CPU time, soooo...
            NativeExecutionPausedForHighlightExecutionEventArgs stepEventArgs = null;
            // The callback captures stepEventArgs by reference; it is assigned just below, before
            // any handler can call back, so Remove finds the right entry.
            SimpleHighlightExecutionEventBookkeeper bookkeeper = new SimpleHighlightExecutionEventBookkeeper(() =>
            {
                lock (_listOutstandingHilightExecutionArgs)
                {
                    _listOutstandingHilightExecutionArgs.Remove(stepEventArgs);
                }
                DoFinishedHighlighting(finishedHighlightingOpaqueCookieArg);
            });
            // The args must be in the outstanding list before any subscriber sees them, so that
            // disabling highlighting or stopping the executable can cancel or invalidate them.
            stepEventArgs = new NativeExecutionPausedForHighlightExecutionEventArgs(signalsDataInfo, bookkeeper);
            lock (_listOutstandingHilightExecutionArgs)
            {
                _listOutstandingHilightExecutionArgs.Add(stepEventArgs);
            }

            Delegate[] debugEventSubscribers = null;
            if (ExecutionPausedForHighlightExecution != null)
            {
                // The invocation list is copied under a lock so later subscribe or unsubscribe
                // calls do not change the set of handlers counted by the bookkeeper.
                lock (ExecutionPausedForHighlightExecution)
                {
                    debugEventSubscribers = ExecutionPausedForHighlightExecution.GetInvocationList();
                }
            }
            // This count belongs to this method and is released in the finally block, so
            // DoFinishedHighlighting cannot run until every subscriber has been called, even if a
            // handler throws.
            bookkeeper.IncrementExpectedDoneMessagesCount();
            try
            {
                if (debugEventSubscribers != null)
                {
                    foreach (EventHandler<ExecutionPausedForHighlightExecutionEventArgs> eventHandler in
                        debugEventSubscribers.Cast<EventHandler<ExecutionPausedForHighlightExecutionEventArgs>>())
                    {
                        // Each subscriber adds its own expected-done message before it is invoked;
                        // highlighting finishes only after every subscriber has reported back and
                        // the finally block has run.
                        bookkeeper.IncrementExpectedDoneMessagesCount();
                        eventHandler(this, stepEventArgs);
                    }
                }
                else
                {
                    Log.ReportErrorInternal(1973361453,
                        "NativeDebugVI for \"{0}\" has no one subscribing ExecutionPausedForHighlightExecution, why is highlighting enabled?",
                        Executable.CompiledName);
                }
            }
            finally
            {
                bookkeeper.DoneHandlingExecutionHighlighting();
            }
        }
        #endregion

        // NOTE: Do not call this function if disposing; the synchrony is wrong.
        private void ImmediatelyFinishOutstandingHighlightExecutionArgs()
        {
            this.ThrowIfDisposed();

            lock (_listOutstandingHilightExecutionArgs)
            {
                // Iterates a copy because cancelling can run the finished callback, which removes
                // entries from this same list; the lock is re-entrant on the same thread.
                foreach (NativeExecutionPausedForHighlightExecutionEventArgs args in _listOutstandingHilightExecutionArgs.ToArray())
                {
                    args.TypedBookkeeper.CancelExecutionHighlighting();
                }
                _listOutstandingHilightExecutionArgs.Clear();
            }
        }

        // NOTE: Do not call this function if disposing; the synchrony is wrong.
        private void InvalidateAllOutstandingHighlightExecutionArgs()
        {
            this.ThrowIfDisposed();

            lock (_listOutstandingHilightExecutionArgs)
            {
                // Unlike the cancel path, BecomeInvalid is expected not to remove from the list,
                // so the live list is iterated and then cleared.
                foreach (NativeExecutionPausedForHighlightExecutionEventArgs args in _listOutstandingHilightExecutionArgs)
                {
                    args.TypedBookkeeper.BecomeInvalid();
                }
                _listOutstandingHilightExecutionArgs.Clear();
            }
        }

        #region IProbingDebugger Members

        public bool GetLatestProbeValue(string probeId, out object currentValue, out DateTime lastUpdate)
        {
            currentValue = null;
            // The out values are set before the table call so they are defined even if that call
            // throws.
            lastUpdate = new DateTime();
            return _probeDataTable.GetLatestProbeValue(probeId, out currentValue, out lastUpdate);
        }

        public void ClearProbeValues(string probeId)
        {
            _probeDataTable.ClearProbeValues(probeId);
        }

        #endregion

        #region IDebuggingExecutableHost Members

        private IDetailedExecutionState _lastReportedDetailedExecutionState;

        public event EventHandler<CurrentStateChangedEventArgs<IDetailedExecutionState>> CurrentDetailedExecutionStateChanged
        {
            add
            {
                lock (_currentDetailedExecutionStateChangedEventSubscriberList)
                {
                    bool alreadyHadSubscribers = _currentDetailedExecutionStateChangedEventSubscriberList.HasAnySubscribers;
                    _currentDetailedExecutionStateChangedEventSubscriberList.AddSubscriber(value);

                    // The first subscriber either gets the current state at once or, when updates
                    // are not yet enabled, the cached state is cleared so later subscribers wait
                    // for the first real update.
                    if (!alreadyHadSubscribers)
                    {
                        if (NativeExecutableFunction.AreExecutionStateUpdatesEnabled())
                        {
                            // Old and new state are the same value because this is an initial
                            // report, not a transition.
                            value(this,
                                new CurrentStateChangedEventArgs<IDetailedExecutionState>(NativeExecutableFunction.ExecutionTarget,
                                    NativeExecutableFunction, CurrentDetailedExecutionState, CurrentDetailedExecutionState));
                            _lastReportedDetailedExecutionState = CurrentDetailedExecutionState;
                        }
                        else
                        {
                            SetWaitingForLatestExecutionStateUpdate();
                        }

                        // Only for the first current execution state changed event subscriber do we listen for the first updates
                        NativeExecutableFunction.AddExecutionStateUpdateListener();
                        return;
                    }

                    // If we have already reported a new latest value, and we're just adding a late listener, report the latest value immediately.
                    if (IsWaitingForLatestExecutionStateUpdate())
                    {
                        return;
                    }

                    // A late subscriber is given the last reported state at once so it does not
                    // wait for the next change.
                    value(this,
                        new CurrentStateChangedEventArgs<IDetailedExecutionState>(NativeExecutableFunction.ExecutionTarget,
                            NativeExecutableFunction, _lastReportedDetailedExecutionState, _lastReportedDetailedExecutionState));
                }
            }
            remove
            {
                lock (_currentDetailedExecutionStateChangedEventSubscriberList)
                {
                    _currentDetailedExecutionStateChangedEventSubscriberList.RemoveSubscriber(value);
                    if (!_currentDetailedExecutionStateChangedEventSubscriberList.HasAnySubscribers)
                    {
                        NativeExecutableFunction.RemoveExecutionStateUpdateListener();
                    }
                }
            }
        }

        private void SetWaitingForLatestExecutionStateUpdate()
        {
            _lastReportedDetailedExecutionState = null;
        }

        private bool IsWaitingForLatestExecutionStateUpdate()
        {
            return _lastReportedDetailedExecutionState == null;
        }

        /// <summary>
        /// Fires off the an event indicating that the execution state has been changed
        /// </summary>
        /// <param name="args">The event args containing information about the event.</param>
        protected void FireDetailedExecutionStateChangedEvent(
            CurrentStateChangedEventArgs<IDetailedExecutionState> args)
        {
            EventHandler<CurrentStateChangedEventArgs<IDetailedExecutionState>> eventHandler;
            lock (_currentDetailedExecutionStateChangedEventSubscriberList)
            {
                eventHandler = _currentDetailedExecutionStateChangedEventSubscriberList.EventHandler;
                // The cached state is updated under the same lock as add, so a subscriber added
                // concurrently either sees this state at once or is included in the handler taken
                // here.
                _lastReportedDetailedExecutionState = args.NewExecutionState;
            }
            if (eventHandler != null)
            {
                // Handlers are invoked outside the lock so a handler that subscribes or
                // unsubscribes cannot deadlock.
                eventHandler(this, args);
            }
        }
        #endregion

        /// <summary>
        /// Base Member Override
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // Unsubscribes from the executable so that state events no longer reach this instance
            // after disposal.
            this.CheckObjectInvariants();
            _probeDataTable.Dispose();
            NativeExecutableFunction.ExecutionStateChangedFromExecutable -=
                OnExecutionStateChangedFromExecutable;

            NativeExecutableFunction.CurrentSimpleExecutionStateChanging -= OnSimpleStateChanging;

            base.DisposeManagedResources();
        }

        #region IDebuggee Members

        /// <summary>
        /// Detached event.
        /// </summary>
        public event EventHandler<EventArgs> Detached;

        /// <summary>
        /// Raise the Detached event.
        /// </summary>
        protected void OnDetached()
        {
            Detached?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// CurrentDebugState
        /// </summary>
        public DebugState CurrentDebugState
        {
            get
            {
                return DoGetCurrentDebugState();
            }
            protected set
            {
                NativeTargetEventSource.Log.SetCurrentDebugState(value, _executableFunction);
                DoSetCurrentDebugState(value);
            }
        }

        /// <summary>
        /// IsPaused
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return IsPausedCore();
            }
        }

        /// <summary>
        /// CurrentDetailedExecutionState
        /// </summary>
        public IDetailedExecutionState CurrentDetailedExecutionState
        {
            get
            {
                return CurrentDetailedExecutionStateCore();
            }
        }

        /// <summary>
        /// Addresses <see cref="IDebuggee.Executable"/>.
        /// </summary>
        public ITopLevelExecutable Executable
        {
            get
            {
                return _executableFunction;
            }
        }

        // whether execution highlighting is currently enabled
        private bool _executionHighlighting;

        /// <summary>
        /// Gets whether retain wire values functionality is currently on.
        /// </summary>
        public bool RetainWireValuesEnabled
        {
            get;
            private set;
        }

        /// <summary>
        /// Turns retain wire values functionality on-if it is not on already.
        /// </summary>
        public void EnableRetainWireValues()
        {
            // The flag guards the core call, so repeated enable or disable calls reach the derived
            // class only once per change.
            if (!RetainWireValuesEnabled)
            {
                RetainWireValuesEnabled = true;
                EnableRetainWireValuesCore();
            }
        }

        /// <summary>
        /// Turns retain wire values functionality off-if it is on.
        /// </summary>
        public void DisableRetainWireValues()
        {
            if (RetainWireValuesEnabled)
            {
                RetainWireValuesEnabled = false;
                DisableRetainWireValuesCore();
            }
        }

        /// <summary>
        /// StepOut which worked for Native Frame structures and native subroutines.
        /// </summary>
        public void ForceStepOut()
        {
            DoForceStepOut();
        }

        /// <summary>
        /// PendingNodes
        /// </summary>        
        public string PendingNodes
        {
            get
            {
                this.ThrowIfDisposed();
                var nodeString = DoGetPendingNode();

                if (nodeString == null)
                {
                    return null;
                }

                // Only the first id for the topmost source file is used; if the flattened string
                // holds none, First throws.
                var id = SourceModelIdCollectionWrapper.ConvertFromFlattenedString(nodeString).IdsForTopmostSourceFile.First();
                var toReturn = new StringBuilder(id.SourceModelId.ToString());
                if (!String.IsNullOrEmpty(id.SubpartId))
                {
                    // Rebuilds the "id#subpart" form that PendingNodeToQualifiedName and
                    // GetModelConnectableFromIdentifier expect.
                    toReturn.AppendFormat(CultureInfo.InvariantCulture, "#{0}", id.SubpartId);
                }

                return toReturn.ToString();
            }
        }

        /// <summary>
        /// GetImmediateCaller
        /// </summary>        
        public CallStackEditorElement GetImmediateCaller()
        {
            this.ThrowIfDisposed();

            return DoGetImmediateCaller().ToCallStackEditorElement();
        }

        /// <summary>
        /// GetCallStack
        /// </summary>        
        public IReadOnlyList<CallStackEditorElement> GetCallStack()
        {
            this.ThrowIfDisposed();

            return DoGetCallStack().ToEditorCallStack();
        }

        /// <summary>
        /// PauseWhenPossible
        /// </summary>
        public void PauseWhenPossible()
        {
            NativeTargetEventSource.Log.PauseWhenPossible(_executableFunction);

            DoPauseWhenPossible();
        }

        /// <summary>
        /// Resume
        /// </summary>
        public void Resume()
        {
            this.ThrowIfDisposed();

            // Resume is a no-op unless the VI is paused or code generation is in progress.
            if (!CurrentDebugState.HasFlag(DebugState.CodeGenerationInProgress) && !IsPaused)
            {
                return;
            }
            NativeTargetEventSource.Log.Resume(_executableFunction);

            DoResume();
        }

        /// <summary>
        /// StepInHack
        /// </summary>
        public void StepInHack()
        {
            NativeTargetEventSource.Log.StepInHack(_executableFunction);

            DoStepInHack();
        }

        /// <summary>
        /// StepOverHack
        /// </summary>
        public void StepOverHack()
        {
            NativeTargetEventSource.Log.StepOverHack(_executableFunction);

            DoStepOverHack();
        }

        /// <summary>
        /// AddProbe
        /// </summary>        
        public string AddProbe(string node)
        {
            NativeTargetEventSource.Log.AddProbe(node, _executableFunction);

            return AddProbeCore(node);
        }

        /// <summary>
        /// RemoveProbe
        /// </summary>        
        public string RemoveProbe(string node)
        {
            NativeTargetEventSource.Log.RemoveProbe(node, _executableFunction);

            return RemoveProbeCore(node);
        }

        /// <summary>
        /// SetBreakpoint
        /// </summary>        
        public Task<string> SetBreakpointAsync(string locationIdentifier)
        {
            NativeTargetEventSource.Log.SetBreakpoint(locationIdentifier, _executableFunction);

            return SetBreakpointCoreAsync(locationIdentifier);
        }

        /// <summary>
        /// ClearBreakpoint
        /// </summary>        
        public Task<string> ClearBreakpointAsync(string locationIdentifier)
        {
            NativeTargetEventSource.Log.ClearBreakpoint(locationIdentifier, _executableFunction);

            return ClearBreakpointCoreAsync(locationIdentifier);
        }

        /// <summary>
        /// Enable Breakpoint
        /// </summary>        
        public Task<string> EnableBreakpointAsync(string locationIdentifier)
        {
            // Enabling is the same as setting the breakpoint; disabling below is the same as
            // clearing it.
            return this.SetBreakpointAsync(locationIdentifier);
        }

        /// <summary>
        /// Disable Breakpoint
        /// </summary>        
        public Task<string> DisableBreakpointAsync(string locationIdentifier)
        {
            return this.ClearBreakpointAsync(locationIdentifier);
        }

        /// <summary>
        /// SetExecutionHighlighting
        /// </summary>
        public void SetExecutionHighlighting(bool enabled)
        {
            NativeTargetEventSource.Log.SetExecutionHighlighting(enabled, _executableFunction);

            // Repeating the same setting does nothing, so the derived class sees only real
            // changes.
            if (_executionHighlighting != enabled)
            {
                _executionHighlighting = enabled;
                DoSetExecutionHighlighting(_executionHighlighting);
                if (!enabled)
                {
                    // When highlighting is turned off, waiting handshakes are cancelled so
                    // execution is not held for highlighting that will never finish.
                    ImmediatelyFinishOutstandingHighlightExecutionArgs();
                }
            }
        }

        /// <summary>
        /// SetCallerTempBreakpoint
        /// </summary>
        public void SetCallerTempBreakpoint()
        {
            this.ThrowIfDisposed();

            DoSetCallerTempBreakpoint();
        }

        #endregion

        #region IHighLevelDebugger Members

        /// <summary>
        /// A custom event handler.
        /// </summary>
        public event EventHandler<ProbeHitEventArgs> ProbeDataAvailable;

        #endregion
        /// <summary>
        /// Determines whether the specified object invariants hold.
        /// </summary>
        protected virtual void CheckObjectInvariants()
        {
            Verifier.VerifyValueIsNotNull(_executableFunction, nameof(_executableFunction));
            Verifier.VerifyValueIsNotNull(_probeDataTable, nameof(_probeDataTable));
        }
    }
}
