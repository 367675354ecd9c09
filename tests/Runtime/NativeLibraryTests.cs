using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime.Engine;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Runtime
{
    /// <summary>The plug-in's engine libraries, bound to the runtime engine by export name.</summary>
    public class NativeLibraryTests
    {
        [Fact]
        public void Libraries_BindEveryExport_AndReadTheCompilerApiVersion()
        {
            // Building either instance binds all of its exports; a missing or mismatched one throws here.
            Assert.Equal(NativeEngine.CompilerApiVersion, NativeCompilerLibrary.Instance.CompilerApiVersion);
            Assert.NotNull(NativeExecutionLibrary.Instance);
        }
    }
}
