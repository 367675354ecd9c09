/*
 * Publishes trace events for the native target's debugger and runtime through a
 * System.Diagnostics.Tracing EventSource named "NI-NativeTarget". Each public [NonEvent] method
 * takes runtime objects, checks IsEnabled for Informational level and its keyword, and only then
 * turns those objects into strings and calls a private [Event] method of the same name, which
 * passes them to WriteEvent under a TraceEvent id. One shared instance is reached through Log.
 * Keywords splits the events into Debug, ObjectLifetime and NcgRuntime groups that a listener can
 * enable separately.
 */
using System.Diagnostics.Tracing;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.Restricted.NativeTarget.EventTracing {
    /// <summary>
    /// This Name is the provider name listeners enable; renaming it means existing sessions no
    /// longer receive these events.
    /// </summary>
    [EventSource(Name = "NI-NativeTarget")]
    sealed internal class NativeTargetEventSource : EventSourceBase {
        /// <summary>
        /// The private constructor leaves Log as the only way to get an instance, so every caller
        /// writes through the same source, created on first access.
        /// </summary>
        public static NativeTargetEventSource Log { get { return _log.Value; } }

        private static readonly System.Lazy<NativeTargetEventSource> _log =
           new System.Lazy<NativeTargetEventSource>(() => new NativeTargetEventSource());

        private NativeTargetEventSource() : base() { }

        /// <summary>
        /// The IsEnabled check comes first so CompiledName is read and the enum cast runs only
        /// while a session listens to Debug at Informational or a more verbose level; DebugState is
        /// sent as its int value.
        /// </summary>
        [NonEvent]
        public void SetCurrentDebugState(DebugState debugState, NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                SetCurrentDebugState(executableFunction.CompiledName, (int)debugState);
            }
        }
        /// <summary>
        /// The id in this attribute must equal the one passed to WriteEvent below, and the
        /// arguments must be passed in declaration order, because EventSource derives the event
        /// layout from this signature; {0} and {1} in Message are those parameters by position.
        /// </summary>
        [Event(
            (int)TraceEvent.SetCurrentDebugState,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\" DebugState Flag Set to \"{1}\"",
            Keywords = Keywords.Debug)]
        private void SetCurrentDebugState(string compiledName, int debugState) {
            WriteEvent(
                (int)TraceEvent.SetCurrentDebugState,
                compiledName,
                debugState);
        }

        /// <summary>
        /// Same guard-then-forward shape as the other wrappers: with no Debug session enabled the
        /// executable is never touched, so a null executableFunction only fails while tracing is
        /// on.
        /// </summary>
        [NonEvent]
        public void PauseWhenPossible(NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                PauseWhenPossible(executableFunction.CompiledName);
            }
        }
        /// <summary>
        /// Logs only the compiled name; the event carries no location or reason for the pause.
        /// </summary>
        [Event(
            (int)TraceEvent.PauseWhenPossible,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\": PauseWhenPossible.",
            Keywords = Keywords.Debug)]
        private void PauseWhenPossible(string compiledName) {
            WriteEvent(
                (int)TraceEvent.PauseWhenPossible,
                compiledName);
        }

        /// <summary>
        /// Recorded under the Debug keyword at Informational level like the other debugger-control
        /// events, so enabling Debug shows pause, resume and step events together in one ordered
        /// stream.
        /// </summary>
        [NonEvent]
        public void Resume(NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                Resume(executableFunction.CompiledName);
            }
        }
        [Event(
            (int)TraceEvent.Resume,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\": Resume.",
            Keywords = Keywords.Debug)]
        private void Resume(string compiledName) {
            WriteEvent(
                (int)TraceEvent.Resume,
                compiledName);
        }

        /// <summary>
        /// StepInHack and StepOverHack each have their own TraceEvent id, while their messages read
        /// "Step In" and "Step over".
        /// </summary>
        [NonEvent]
        public void StepInHack(NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                StepInHack(executableFunction.CompiledName);
            }
        }
        [Event(
            (int)TraceEvent.StepInHack,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\": Step In.",
            Keywords = Keywords.Debug)]
        private void StepInHack(string compiledName) {
            WriteEvent(
                (int)TraceEvent.StepInHack,
                compiledName);
        }

        /// <summary>
        /// Separate id from StepInHack, so a listener can filter step-over events by id alone
        /// without parsing message text.
        /// </summary>
        [NonEvent]
        public void StepOverHack(NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                StepOverHack(executableFunction.CompiledName);
            }
        }
        [Event(
            (int)TraceEvent.StepOverHack,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\": Step over.",
            Keywords = Keywords.Debug)]
        private void StepOverHack(string compiledName) {
            WriteEvent(
                (int)TraceEvent.StepOverHack,
                compiledName);
        }

        /// <summary>
        /// The public signature takes node first, but the event records compiledName first, so {0}
        /// in the message is the function and {1} the node; keep this swap in mind when adding
        /// parameters.
        /// </summary>
        [NonEvent]
        public void AddProbe(string node, NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                AddProbe(executableFunction.CompiledName, node);
            }
        }
        [Event(
            (int)TraceEvent.AddProbe,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\" adding probe on: {1}.",
            Keywords = Keywords.Debug)]
        private void AddProbe(string compiledName, string node) {
            WriteEvent(
                (int)TraceEvent.AddProbe,
                compiledName,
                node);
        }

        /// <summary>
        /// Mirrors AddProbe with its own id, so adding and removing a probe can be paired by
        /// compiled name and node text.
        /// </summary>
        [NonEvent]
        public void RemoveProbe(string node, NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                RemoveProbe(executableFunction.CompiledName, node);
            }
        }
        [Event(
            (int)TraceEvent.RemoveProbe,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\" removing probe on: {1}.",
            Keywords = Keywords.Debug)]
        private void RemoveProbe(string compiledName, string node) {
            WriteEvent(
                (int)TraceEvent.RemoveProbe,
                compiledName,
                node);
        }      

        /// <summary>
        /// Same argument swap as AddProbe: node comes first here but is the second field of the
        /// event.
        /// </summary>
        [NonEvent]        
        public void ClearBreakpoint(string node, NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                ClearBreakpoint(executableFunction.CompiledName, node);
            }
        }
        [Event(
            (int)TraceEvent.ClearBreakpoint,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\" clearing breakpoint: {1}.",
            Keywords = Keywords.Debug)]
        private void ClearBreakpoint(string compiledName, string node) {
            WriteEvent(
                (int)TraceEvent.ClearBreakpoint,
                compiledName,
                node);
        }
        
        /// <summary>
        /// The bool is passed straight through as the second payload field, so the message shows
        /// True or False for highlighting being switched on or off.
        /// </summary>
        [NonEvent]
        public void SetExecutionHighlighting(bool enabled, NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                SetExecutionHighlighting(executableFunction.CompiledName, enabled);
            }
        }
        [Event(
            (int)TraceEvent.SetExecutionHighlighting,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\" setting ExecutionHighlighting: {1}.",
            Keywords = Keywords.Debug)]
        private void SetExecutionHighlighting(string compiledName, bool enabled) {
            WriteEvent(
                (int)TraceEvent.SetExecutionHighlighting,
                compiledName,
                enabled);
        }

        /// <summary>
        /// Only PendingNode is taken from the breakpoint arguments; nothing else in them reaches
        /// the trace.
        /// </summary>
        [NonEvent]
        public void OnShowNode(BreakpointHitEventArgs breakpointHitEventArgs, NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                OnShowNode(executableFunction.CompiledName, breakpointHitEventArgs.PendingNode);
            }
        }
        [Event(
            (int)TraceEvent.OnShowNode,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\" showing \"{1}\".",
            Keywords = Keywords.Debug)]
        private void OnShowNode(string compiledName, string pendingNode) {
            WriteEvent(
                (int)TraceEvent.OnShowNode,
                compiledName,
                pendingNode);
        }

        /// <summary>
        /// Carries only the compiled name; the highlighted nodes themselves are reported through
        /// OnShowNode events.
        /// </summary>
        [NonEvent]
        public void OnStartHighlighting(NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                OnStartHighlighting(executableFunction.CompiledName);
            }
        }
        [Event(
            (int)TraceEvent.OnStartHighlighting,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\" initiating highlighting the block diagram.",
            Keywords = Keywords.Debug)]
        private void OnStartHighlighting(string compiledName) {
            WriteEvent(
                (int)TraceEvent.OnStartHighlighting,
                compiledName);
        }
        
        /// <summary>
        /// Unlike the probe add and remove wrappers, the executable comes first here and is also
        /// the first event field.
        /// </summary>
        [NonEvent]
        public void OnProbeDataAvailable(NativeTopLevelPanelExecutable executableFunction, string signalId) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                OnProbeDataAvailable(executableFunction.CompiledName, signalId);
            }
        }
        [Event(
            (int)TraceEvent.OnProbeDataAvailable,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\"  received new probe data for \"{1}\".",
            Keywords = Keywords.Debug)]
        private void OnProbeDataAvailable(string compiledName, string signalId) {
            WriteEvent(
                (int)TraceEvent.OnProbeDataAvailable,
                compiledName,
                signalId);
        }        
        
        /// <summary>
        /// Accepts any ITopLevelExecutable rather than the panel executable the other debug
        /// wrappers take, since it only needs CompiledName.
        /// </summary>
        [NonEvent]
        public void GetDebuggerForFunction(ITopLevelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                GetDebuggerForFunction(executableFunction.CompiledName);
            }
        }
        [Event(
            (int)TraceEvent.GetDebuggerForFunction,
            Level = EventLevel.Informational,
            Message = "Trying to get Debugger for \"{0}\".",
            Keywords = Keywords.Debug)]
        private void GetDebuggerForFunction(string compiledName) {
            WriteEvent(
                (int)TraceEvent.GetDebuggerForFunction,
                compiledName);
        }

        /// <summary>
        /// Logged under ObjectLifetime, not Debug, so it appears only when that keyword is on. The
        /// first two payload fields are fixed strings, giving a message like NativeDebugVI for
        /// IExecutable:"MyVI" created.
        /// </summary>
        [NonEvent]
        public void NativeDebugVICreated(NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.ObjectLifetime)) {
                NativeDebugVICreated("NativeDebugVI", "IExecutable", executableFunction.CompiledName);
            }
        }
        [Event(
            (int)TraceEvent.NativeDebugVICreated,
            Level = EventLevel.Informational,
            Message = "{0} for {1}:\"{2}\" created.",
            Keywords = Keywords.ObjectLifetime)]
        private void NativeDebugVICreated(
            string debugVIName,
            string executableName,
            string compiledName) {
            WriteEvent(
                (int)TraceEvent.NativeDebugVICreated,
                debugVIName,
                executableName,
                compiledName);
        }

        /// <summary>
        /// The NCG events take a NativeLVContext and log context.Value.ToString(), so the context
        /// shows up as the text of its value in a string field.
        /// </summary>
        [NonEvent]
        public void NcgOpenVirtualInstrument(string viName, NativeLVContext context) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgOpenVirtualInstrument(viName, context.Value.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgOpenVirtualInstrument,
            Level = EventLevel.Informational,
            Message = "NCG opening VI:\"{0}\", NativeLVContext value:\"{1}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgOpenVirtualInstrument(
            string viName,
            string contextValue) {
            WriteEvent(
                (int)TraceEvent.NcgOpenVirtualInstrument,
                viName,
                contextValue);
        }

        /// <summary>
        /// Load and unload of a class log the same two fields under different ids, so a listener
        /// can pair them by class name and context text.
        /// </summary>
        [NonEvent]
        public void NcgLoadClass(string className, NativeLVContext context) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgLoadClass(className, context.Value.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgLoadClass,
            Level = EventLevel.Informational,
            Message = "NCG loading class:\"{0}\", NativeLVContext value:\"{1}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgLoadClass(
            string className,
            string contextValue) {
            WriteEvent(
                (int)TraceEvent.NcgLoadClass,
                className,
                contextValue);
        }

        /// <summary>
        /// Counterpart of NcgLoadClass, with the same field order of class name then context text.
        /// </summary>
        [NonEvent]
        public void NcgUnloadClass(string className, NativeLVContext context) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgUnloadClass(className, context.Value.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgUnloadClass,
            Level = EventLevel.Informational,
            Message = "NCG unloading class:\"{0}\", NativeLVContext value:\"{1}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgUnloadClass(
            string className,
            string contextValue) {
            WriteEvent(
                (int)TraceEvent.NcgUnloadClass,
                className,
                contextValue);
        }

        /// <summary>
        /// The component token is logged through its ToString text next to the component name and
        /// context.
        /// </summary>
        [NonEvent]
        public void NcgLoadInteractiveComponent(string componentName, ExecutableComponentToken componentToken, NativeLVContext context) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgLoadInteractiveComponent(componentName, componentToken.ToString(), context.Value.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgLoadInteractiveComponent,
            Level = EventLevel.Informational,
            Message = "NCG loading an interactive component:\"{0}\", token:\"{1}\", NativeLVContext value:\"{2}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgLoadInteractiveComponent(
            string componentName,
            string componentToken,
            string contextValue) {
            WriteEvent(
                (int)TraceEvent.NcgLoadInteractiveComponent,
                componentName,
                componentToken,
                contextValue);
        }

        /// <summary>
        /// Unload identifies the component only by token text and context; no component name is
        /// passed.
        /// </summary>
        [NonEvent]
        public void NcgUnloadInteractiveComponent(ExecutableComponentToken componentToken, NativeLVContext context) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgUnloadInteractiveComponent(componentToken.ToString(), context.Value.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgUnloadInteractiveComponent,
            Level = EventLevel.Informational,
            Message = "NCG unloading an interactive component:\"{0}\", NativeLVContext value:\"{1}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgUnloadInteractiveComponent(
            string componentToken,
            string contextValue) {
            WriteEvent(
                (int)TraceEvent.NcgUnloadInteractiveComponent,
                componentToken,
                contextValue);
        }

        /// <summary>
        /// Both the old and the replacement token are logged, letting a listener follow a component
        /// across a reload by matching its earlier token.
        /// </summary>
        [NonEvent]
        public void NcgReloadInteractiveComponent(string componentName, ExecutableComponentToken componentToken, ExecutableComponentToken newComponentToken, NativeLVContext context) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgReloadInteractiveComponent(componentName, componentToken.ToString(), newComponentToken.ToString(), context.Value.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgReloadInteractiveComponent,
            Level = EventLevel.Informational,
            Message = "NCG reloading an interactive component:\"{0}\", token:\"{1}\". New componentToken:\"{2}\", NativeLVContext value:\"{3}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgReloadInteractiveComponent(
            string componentName,
            string componentToken,
            string newComponentToken,
            string contextValue) {
            WriteEvent(
                (int)TraceEvent.NcgReloadInteractiveComponent,
                componentName,
                componentToken,
                newComponentToken,
                contextValue);
        }

        [NonEvent]
        public void NcgAllocateLVContext(string projectGuid, NativeLVContext context) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgAllocateLVContext(projectGuid, context.Value.ToString());
            }
        }
        /// <summary>
        /// The payload order is projectGuid then context, but the message shows {1} before {0}, so
        /// the text reads context first while the fields stay in declaration order.
        /// </summary>
        [Event(
            (int)TraceEvent.NcgAllocateLVContext,
            Level = EventLevel.Informational,
            Message = "NCG allocating LV Context:\"{1}\", projectGuid:\"{0}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgAllocateLVContext(
            string projectGuid,
            string contextValue) {
            WriteEvent(
                (int)TraceEvent.NcgAllocateLVContext,
                projectGuid,
                contextValue);
        }

        /// <summary>
        /// Counterpart of NcgAllocateLVContext; matching the context text links a dispose to its
        /// allocation.
        /// </summary>
        [NonEvent]
        public void NcgDisposeLVContext(NativeLVContext context) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgDisposeLVContext(context.Value.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgDisposeLVContext,
            Level = EventLevel.Informational,
            Message = "NCG disposing LV Context:\"{0}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgDisposeLVContext(string contextValue) {
            WriteEvent(
                (int)TraceEvent.NcgDisposeLVContext,
                contextValue);
        }

        /// <summary>
        /// Both references are logged through ToString, old one first, so a listener can chain
        /// successive reloads of the same VI.
        /// </summary>
        [NonEvent]
        public void NcgReloadVirtualInstrument(VIReference viReference, VIReference newVIReference) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgReloadVirtualInstrument(viReference.ToString(), newVIReference.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgReloadVirtualInstrument,
            Level = EventLevel.Informational,
            Message = "NCG Reloading VI:\"{0}\". New VI reference:\"{1}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgReloadVirtualInstrument(
            string viReference,
            string newVIReference) {
            WriteEvent(
                (int)TraceEvent.NcgReloadVirtualInstrument,
                viReference,
                newVIReference);
        }

        /// <summary>
        /// The synchronization argument is logged as its ToString text beside the VI reference.
        /// </summary>
        [NonEvent]
        public void NcgCloseVirtualInstrument(VIReference viReference, Synchronization synchronization) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgCloseVirtualInstrument(viReference.ToString(), synchronization.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgCloseVirtualInstrument,
            Level = EventLevel.Informational,
            Message = "NCG closing VI:\"{0}\" with synchronization:\"{1}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgCloseVirtualInstrument(
        string viReference,
        string synchronization) {
            WriteEvent(
                (int)TraceEvent.NcgCloseVirtualInstrument,
                viReference,
                synchronization);
        }

        /// <summary>
        /// Only the reference text is logged; no context value accompanies resume.
        /// </summary>
        [NonEvent]
        public void NcgResumeVirtualInstrument(VIReference viReference) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                NcgResumeVirtualInstrument(viReference.ToString());
            }
        }
        [Event(
            (int)TraceEvent.NcgResumeVirtualInstrument,
            Level = EventLevel.Informational,
            Message = "NCG resuming VI:\"{0}\".",
            Keywords = Keywords.NcgRuntime)]
        private void NcgResumeVirtualInstrument(
        string viReference) {
            WriteEvent(
                (int)TraceEvent.NcgResumeVirtualInstrument,
                viReference);
        }

        /// <summary>
        /// Same argument swap as AddProbe and ClearBreakpoint: node is the first parameter but the
        /// second event field.
        /// </summary>
        [NonEvent]
        public void SetBreakpoint(string node, NativeTopLevelPanelExecutable executableFunction) {
            if (IsEnabled(EventLevel.Informational, Keywords.Debug)) {
                SetBreakpoint(executableFunction.CompiledName, node);
            }
        }
        [Event(
            (int)TraceEvent.SetBreakpoint,
            Level = EventLevel.Informational,
            Message = "Debugger for \"{0}\" setting breakpoint on: {1}.",
            Keywords = Keywords.Debug)]
        private void SetBreakpoint(string compiledName, string node) {
            WriteEvent(
                (int)TraceEvent.SetBreakpoint,
                compiledName,
                node);
        }

        /// <summary>
        /// Test-set membership events go under NcgRuntime, not Debug; the message labels the
        /// NativeExecutableId's ToString text as the VI.
        /// </summary>
        [NonEvent]
        public void OnAddedToTestSet(NativeExecutableId nativeExecutableId) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                OnAddedToTestSet(nativeExecutableId.ToString());
            }
        }
        [Event(
            (int)TraceEvent.OnAddedToTestSet,
            Level = EventLevel.Informational,
            Message = "VI:\"{0}\" has been added to test set.",
            Keywords = Keywords.NcgRuntime)]
        private void OnAddedToTestSet(string nativeExecutableName) {
            WriteEvent(
                (int)TraceEvent.OnAddedToTestSet,
                nativeExecutableName);
        }

        /// <summary>
        /// Counterpart of OnAddedToTestSet with the same single field, so additions and removals
        /// can be matched by that text.
        /// </summary>
        [NonEvent]
        public void OnRemovedFromTestSet(NativeExecutableId nativeExecutableId) {
            if (IsEnabled(EventLevel.Informational, Keywords.NcgRuntime)) {
                OnRemovedFromTestSet(nativeExecutableId.ToString());
            }
        }
        [Event(
            (int)TraceEvent.OnRemovedFromTestSet,
            Level = EventLevel.Informational,
            Message = "VI:\"{0}\" has been removed from test set.",
            Keywords = Keywords.NcgRuntime)]
        private void OnRemovedFromTestSet(string nativeExecutableName) {
            WriteEvent(
                (int)TraceEvent.OnRemovedFromTestSet,
                nativeExecutableName);
        }

        /// <summary>
        /// Each keyword is a separate bit, so a session can combine them: a mask of 5 enables Debug
        /// (1) and NcgRuntime (4) but leaves ObjectLifetime (2) off. A new keyword needs an unused
        /// bit.
        /// </summary>
        public static class Keywords {
            public const EventKeywords Debug = (EventKeywords)1;
            public const EventKeywords ObjectLifetime = (EventKeywords)2;
            public const EventKeywords NcgRuntime = (EventKeywords)4;
        }
    }
}
