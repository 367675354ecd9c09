using System;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests
{
    public class NativeTargetSymbolTableProviderServiceTests
    {
        [Fact]
        public void TargetEnvoy_GetsTheBuildSymbols_WhileAttached()
        {
            using (var host = new CompositionHost(typeof(NativeTargetSymbolTableProviderService).Assembly))
            {
                // The keyword decides the binding: only this target's envoy gets the provider, as
                // the last assertion shows.
                var target = new Envoy(new Project(host), "InProcessNativeDesktopTarget");
                ISymbolTableProvider provider = target.QueryService<ISymbolTableProvider>().Single();
                Assert.Equal(SymbolTableProviderLevel.BaseSystem, provider.Level);

                // The CPU and bitness symbols follow the test process, so the expected values are
                // built from it.
                bool is64 = Environment.Is64BitProcess;
                // The comparison is ordered, so the symbols must come in this order.
                Assert.Equal(
                    new[] { "CPU=" + (is64 ? "x64" : "x86"), "OS=Win", "TARGET_BITNESS=" + (is64 ? "64" : "32"), "TARGET_TYPE=Windows" },
                    provider.SymbolTableForChildren.Select(s => s.Name + "=" + s.Value));
                Assert.All(provider.SymbolTableForAssociatedEnvoy, s => Assert.Equal(SymbolType.System, s.Type));

                // Detaching empties the child table instead of keeping the last values.
                target.DetachServices();
                Assert.Empty(provider.SymbolTableForChildren);

                // Other targets do not bind the service.
                Assert.Empty(new Envoy(new Project(host), "OtherTarget").QueryService<ISymbolTableProvider>());
            }
        }
    }
}
