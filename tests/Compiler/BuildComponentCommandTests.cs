using System;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Dfir;
using NationalInstruments.MocCommon.Components.Compiler;
using NationalInstruments.NativeTarget.Compiler;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>Building an application or a GLL from a build specification file.</summary>
    public class BuildComponentCommandTests
    {
        [Fact]
        public void ApplicationAndGll_FromASpecFile_AreRefusedForTheirLicences_AndNothingIsWritten()
        {
            // A unique temp folder per run, removed with its contents in finally.
            string folder = Path.Combine(Path.GetTempPath(), "j4-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Copy.vi"), "control x i32 0\nindicator y i32 1\nwire x y\n");
                // "output out" names the folder that must still be absent once both builds are
                // refused.
                File.WriteAllText(Path.Combine(folder, "app.spec"), "name Copier\nversion 1.0.0.2\nvi Copy.vi\nini Copier key=value\noutput out\n");
                var spec = BuildAppSpec.Read(Path.Combine(folder, "app.spec"));

                foreach (var kind in new[] { DfirRootRuntimeType.ApplicationComponentType, DfirRootRuntimeType.GllType })
                {
                    // Each kind gets its own host, so messages from the first build cannot carry
                    // into the second.
                    using (var host = new PluginHost(typeof(NativeCompileSignature).Assembly))
                    {
                        // A refused build gives no package, and the reasons are left as messages
                        // on the root.
                        var root = spec.Build(host, kind, out var package);

                        Assert.Null(package);
                        // A GLL needs both licences and an application only the first.
                        // Assert.Equal checks their order too.
                        var expected = kind == DfirRootRuntimeType.GllType
                            ? new[] { ComponentModelOfComputationUserMessage.MissingAppBuilderLicense, ComponentModelOfComputationUserMessage.MissingGllEarlyAccessLicense }
                            : new[] { ComponentModelOfComputationUserMessage.MissingAppBuilderLicense };
                        Assert.Equal(expected, root.GetDfirMessages().Select(m => m.Descriptor));
                    }
                }
                Assert.False(Directory.Exists(Path.Combine(folder, "out")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
