using System.Diagnostics.Tracing;
using System;
using System.ComponentModel.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;

namespace NationalInstruments.Restricted.NativeTarget.Compiler
{
    /// <summary>
    /// Event source for generating events related to mixed process compilation.
    /// </summary>
    [EventSource(Name = "NI-NativeTargetCompiler")]
    public sealed class NativeTargetCompilerEventSource : EventSource
    {
        /// <summary>
        /// Unique identifier for trace event windows.
        /// </summary>
        public enum TraceEventId
        {
            /// <summary>
            /// No trace event.
            /// </summary>
            None = 0,

            /// <summary>
            /// Trace event indicating where a Native Target Mapper was compiled. 
            /// </summary>
            NativeTargetCompile = 1,
        }

        /// <summary>
        /// Lazy gives one instance per process, created on first use; EventSource names must be
        /// unique, so a second instance under the same name would conflict.
        /// </summary>
        private static readonly Lazy<NativeTargetCompilerEventSource> _log = new Lazy<NativeTargetCompilerEventSource>(
            () => new NativeTargetCompilerEventSource());

        /// <summary>
        /// Gets Instance of NativTargetCompilerEventSource.
        /// </summary>
        public static NativeTargetCompilerEventSource Log
        {
            // Both the Log property and the MEF provider return this same shared instance.
            get { return _log.Value; }
        }

        /// <summary>
        /// Execute scenario for NativeTargetCompilerEvents.
        /// </summary>
        /// <param name="specAndQName"> Spec and Qname of the Native Target object</param>
        [Event((int)TraceEventId.NativeTargetCompile, Level = EventLevel.Warning)]
        private void NativeTargetCompile(string specAndQName)
        {
            // The event id passed here must match the id in the Event attribute, or EventSource
            // reports a mismatch at runtime.
            WriteEvent((int)TraceEventId.NativeTargetCompile, specAndQName);
        }

        /// <summary>
        /// Executes NativeTargetCompile event to record the start of the native compile step.
        /// </summary>
        /// <param name="specAndQName">Spec and QName of the object being compiled</param>
        [NonEvent]
        public void NativeTargetCompile(SpecAndQName specAndQName)
        {
            // The IsEnabled check skips the ToString formatting when no listener is attached.
            if (IsEnabled())
            {
                // Calls the private string overload, which is the real event; this public overload
                // is marked NonEvent so EventSource does not treat it as an event.
                NativeTargetCompile(specAndQName.ToString());
            }
        }
    }

    /// <summary>
    /// Provides the event source for use in other components.
    /// </summary>
    [Export(typeof(IEventSourceProvider))]
    [PartMetadata("RootContainer", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NativeTargetCompilerEventSourceProvider : IEventSourceProvider
    {
        /// <summary>
        /// Gets the associated event source.
        /// </summary>
        public EventSource EventSource
        {
            get { return NativeTargetCompilerEventSource.Log; }
        }
    }
}
