using System.Diagnostics.Tracing;
using System.Linq;
using System.Reflection;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Restricted.NativeTarget.EventTracing;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests
{
    public class NativeTargetEventSourceProviderTests
    {
        // Mono's EventSource is a stub whose Name is empty: the name listeners enable is read off the attribute.
        private static bool IsNativeTargetSource(EventSource source) =>
            source.GetType().GetCustomAttribute<EventSourceAttribute>()?.Name == "NI-NativeTarget";

        [Fact]
        public void Provider_ComposesAndHandsOutTheOneNamedSource()
        {
            using (var first = new CompositionHost(typeof(NativeTargetEventSourceProvider).Assembly))
            using (var second = new CompositionHost(typeof(NativeTargetEventSourceProvider).Assembly))
            {
                var source = first.GetExports<IEventSourceProvider>().Select(e => e.Value.EventSource)
                    .Single(IsNativeTargetSource);
                var again = second.GetExports<IEventSourceProvider>().Select(e => e.Value.EventSource)
                    .Single(IsNativeTargetSource);
                Assert.Same(source, again);
            }
        }
    }
}
