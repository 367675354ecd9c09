using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.LinxTargets;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime.Engine;
using Xunit;
using static NationalInstruments.NativeTarget.Tests.Execution.LocalTargetFixture;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>The local deployer: the allowed libraries and files (copied, or the deploy fails).</summary>
    public class LocalNativeTargetDeployerTests
    {
        /// <summary>
        /// Any composition over this test assembly picks up this export, so the fixture's host and
        /// RunTests' host with hostParts get this list of allowed libraries.
        /// </summary>
        [Export(typeof(IWhitelistDllCalls))]
        public sealed class TestWhitelist : IWhitelistDllCalls
        {
            public IEnumerable<string> AllowedDlls => new[] { "allowed.dll" };
        }

        [Fact]
        public async Task Deploy_HandsTheEngineTheAllowedLibraries_AndCopiesFiles()
        {
            // A fresh folder per run, so runs do not share source or copy files.
            string directory = Path.Combine(Path.GetTempPath(), "b6b-deploy-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            using (var fixture = new LocalTargetFixture())
            using (var deployer = new LocalNativeTargetDeployer(fixture.Host, fixture.Target, identity => null, name => null))
            {
                string source = Path.Combine(directory, "source.txt");
                string copy = Path.Combine(directory, "copy.txt");
                var file = new FileOnDiskBuiltPackage(IdentityOf("data.txt"), "target", source, copy);
                // Deploying before the source file exists must fail, and the message must name the
                // missing source path.
                var missing = await Assert.ThrowsAsync<DeployFailedException>(() => deployer.DeployAsync(file));
                Assert.Contains(source, missing.Message);

                File.WriteAllText(source, "data");
                var deployed = Assert.IsType<SingleFileDeployedPackage>(await deployer.DeployAsync(file));
                Assert.Equal("data", File.ReadAllText(deployed.TargetFilePath));
                // By the time a deploy has run, the exported list has reached the engine's single
                // shared instance.
                Assert.Contains("allowed.dll", NativeEngine.Instance.WhitelistedDlls);
            }
            Directory.Delete(directory, true);
        }
    }
}
