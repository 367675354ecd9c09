using System.Diagnostics.Tracing;
using System.Linq;
using System.Reflection;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Restricted.NativeTarget.Compiler;
using NationalInstruments.Restricted.NativeTarget.EventTracing;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests
{
    public class NativeTargetEventSourceProviderTests
    {
        // Mono's EventSource names a source by its class: the name listeners enable is read off the attribute.
        private static string NameOf(EventSource source) => source.GetType().GetCustomAttribute<EventSourceAttribute>()?.Name;

        [Fact]
        public void HostListener_GetsBothPluginSourcesThroughTheirProviders()
        {
            // Two hosts load the same plug-in assembly, so the last assertion can compare what
            // each composition's listener holds.
            using (var first = new PluginHost(typeof(NativeTargetEventSourceProvider).Assembly))
            using (var second = new PluginHost(typeof(NativeTargetEventSourceProvider).Assembly))
            {
                var sources = first.Composition.GetSharedExportedValue<EventSourceListener>().Sources;
                // Single fails if a name is missing or listed twice, so each provider must add its
                // source exactly once; Same requires the static Log instance itself.
                Assert.Same(NativeTargetEventSource.Log, sources.Single(s => NameOf(s) == "NI-NativeTarget"));
                Assert.Same(NativeTargetCompilerEventSource.Log, sources.Single(s => NameOf(s) == "NI-NativeTargetCompiler"));

                // Each composition's listener gets the same process-wide sources.
                Assert.Equal(sources, second.Composition.GetSharedExportedValue<EventSourceListener>().Sources);
            }
        }
    }
}
