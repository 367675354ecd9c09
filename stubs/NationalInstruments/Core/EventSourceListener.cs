// Stand-in for the host framework's trace listener side (NationalInstruments.Core): a shared MEF part that imports
// every IEventSourceProvider part, as the host does, and enables their event sources on its EventListener, keeping
// the events written to them. (Mono's EventSource writes nothing, so under Mono no events arrive.)
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.Tracing;
using System.Linq;

namespace NationalInstruments.Core
{
    /// <summary>Listens to the event sources of the composed <see cref="IEventSourceProvider"/> parts.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class EventSourceListener : EventListener, IPartImportsSatisfiedNotification
    {
        private readonly List<EventSource> _sources = new List<EventSource>();
        private readonly List<EventWrittenEventArgs> _events = new List<EventWrittenEventArgs>();

        [ImportMany]
        public IEnumerable<IEventSourceProvider> Providers { get; set; }

        /// <summary>The sources handed over by the providers, enabled at every level and keyword.</summary>
        public IReadOnlyList<EventSource> Sources
        {
            get { lock (_sources) { return _sources.ToList(); } }
        }

        /// <summary>The events written to the sources so far.</summary>
        public IReadOnlyList<EventWrittenEventArgs> Events
        {
            get { lock (_events) { return _events.ToList(); } }
        }

        public void OnImportsSatisfied()
        {
            foreach (EventSource source in Providers.Select(p => p.EventSource).Distinct())
            {
                lock (_sources)
                {
                    _sources.Add(source);
                }
                EnableEvents(source, EventLevel.Verbose, EventKeywords.All);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            lock (_events)
            {
                _events.Add(eventData);
            }
        }
    }
}
