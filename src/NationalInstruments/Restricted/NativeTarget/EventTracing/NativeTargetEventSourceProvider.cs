/*
 * Exports the shared NativeTargetEventSource through MEF as an IEventSourceProvider so the host
 * can find and enable it; it returns Log instead of creating another source.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.Tracing;
using NationalInstruments.Core;

namespace NationalInstruments.Restricted.NativeTarget.EventTracing {
    [Export (typeof(IEventSourceProvider))]
    [PartMetadata("RootContainer", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NativeTargetEventSourceProvider : IEventSourceProvider {
        public EventSource EventSource { get { return NativeTargetEventSource.Log; } }
    }
}
