using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Restricted.SourceModel.Envoys;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests
{
    /// <summary>The target's external code service reads the functions a shared library exports.</summary>
    public class NativeTargetExternalCodeServiceTests
    {
        [Fact]
        public void ExportedFunctions_OfALibraryBuiltWithGcc_MapEachMangledNameToItsPlainName()
        {
            // A fresh folder per run keeps repeated or parallel runs from sharing the library
            // file; the finally block removes it with its contents.
            string folder = Path.Combine(Path.GetTempPath(), "j5-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string source = Path.Combine(folder, "scale.cpp");
                // Three cases: a C++ function whose name gcc mangles, an extern "C" function
                // exported as written, and a static function that is never exported.
                File.WriteAllText(source, "int scale(int x, double gain) { return (int)(x * gain); }\nextern \"C\" int offset(int x) { return x + 1; }\nstatic int hidden(int x) { return x; }\n");
                string library = Path.Combine(folder, "libscale.so");
                using (var gcc = Process.Start(new ProcessStartInfo("gcc", "-shared -fPIC -o \"" + library + "\" \"" + source + "\"") { UseShellExecute = false }))
                {
                    gcc.WaitForExit();
                    // A nonzero gcc exit code fails the test before the service is asked.
                    Assert.Equal(0, gcc.ExitCode);
                }

                IReadOnlyDictionary<string, string> exports;
                using (var host = new PluginHost(typeof(NativeTargetExternalCodeService).Assembly))
                {
                    exports = host.TargetEnvoy.QueryService<IExternalCodeTarget>().Single().GetExportedFunctions(library);
                }

                // The dictionary must match exactly: the mangled name maps to its readable
                // signature, the C name to itself, and hidden is absent.
                Assert.Equal(new Dictionary<string, string> { { "_Z5scaleid", "scale(int, double)" }, { "offset", "offset" } }, exports);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
