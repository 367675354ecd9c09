using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime.Engine;
using Xunit;
using static NationalInstruments.NativeTarget.Tests.Execution.LocalTargetFixture;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>Classes and interactive components deployed through the target envoy's deployer.</summary>
    public class DeployTests
    {
        /// <summary>
        /// Items are built with no spec. The component defaults to the empty name.
        /// </summary>
        private static SpecAndQName Item(string name, string component = "") =>
            new SpecAndQName(null, ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(name), component));

        [Fact]
        public async Task Class_IsLoadedOnce_AndItsDeployFailsOnceTheTargetIsUninitializedAndItsContextClosed()
        {
            using (var host = new PluginHost(typeof(NativeCompileSignature).Assembly))
            {
                var services = (TargetServices)host.TargetServices;
                var target = (LocalNativeExecutionTarget)services.ExecutionTarget;
                var identity = Item("Gauge.lvclass", "Application");
                IExecutable created = null;
                // This captures the executable the target creates, so the test can check its type.
                target.RegisterExecutableLifetimeManagementHandlers(identity.EditorName, identity.ComponentName, (e, isClone) => created = e, null);

                var package = new NativeTypeBuiltPackage(identity, "target", Buffer("class"), 1, new SpecAndQName[0]);
                await services.DeployTarget.DeployAsync(package);

                var classes = NativeEngine.Instance.FindContext(target.LVContext).Classes;
                // The class is taken out of the engine by hand. The second deploy must not put it
                // back, because the deployer already counts it as loaded.
                Assert.True(classes.Remove(identity.RuntimeName));
                Assert.IsType<LocalNativeExecutableType>(created);
                // The deployer knows the class is on the target and does not load it again.
                await services.DeployTarget.DeployAsync(package);
                Assert.False(classes.ContainsKey(identity.RuntimeName));

                // Uninitialize closes the target's context in the engine (queued on the engine's thread).
                var context = target.LVContext;
                target.Uninitialize();
                // An empty Invoke on the engine's thread runs after the queued close, so the check
                // that follows sees the context gone.
                NativeCompilerLibrary.Instance.Invoke(() => { });
                Assert.Null(NativeEngine.Instance.FindContext(context));
                // Once the target is uninitialized, a deploy fails, and the message names the
                // item.
                var error = await Assert.ThrowsAsync<DeployFailedException>(() =>
                    services.DeployTarget.DeployAsync(new NativeTypeBuiltPackage(Item("Dial.lvclass"), "target", Buffer("class"), 1, new SpecAndQName[0])));
                Assert.Contains("Dial.lvclass", error.Message);
            }
        }

        /// <summary>
        /// This package counts how often it is deployed and unloaded, so the test can check that
        /// the deployer calls each once.
        /// </summary>
        private sealed class CountingPackage : SelfDeployingBuiltPackage
        {
            public CountingPackage(SpecAndQName identity)
                : base(identity, "target")
            {
            }

            public int Deployed { get; private set; }

            public int Unloaded { get; private set; }

            public override void Deploy(NativeExecutionTarget target) => Deployed++;

            public override void Unload(NativeExecutionTarget target) => Unloaded++;
        }

        [Fact]
        public async Task ApplicationComponentAndSelfDeployingPackage_AreDeployedOnce_AndTheSelfDeployingOneUnloadedWithTheItem()
        {
            using (var host = new PluginHost(typeof(NativeCompileSignature).Assembly))
            {
                var services = (TargetServices)host.TargetServices;
                var target = (LocalNativeExecutionTarget)services.ExecutionTarget;
                var application = Item("Summer.gcomp", "Summer");
                IExecutable created = null;
                target.RegisterExecutableLifetimeManagementHandlers(application.EditorName, "Summer", (e, isClone) => created = e, null);
                await services.DeployTarget.DeployAsync(new NativeComponentBuiltPackage(application, target.TargetName, "/apps/summer",
                    new[] { "Summer.exe", "Summer.ini" }, 1, new SpecAndQName[0]));
                // The application path is the install folder joined with the first listed file.
                Assert.Equal(System.IO.Path.Combine("/apps/summer", "Summer.exe"), Assert.IsType<LocalApplicationComponentExecutable>(created).ApplicationPath);

                var package = new CountingPackage(Item("Helper.bin"));
                await services.DeployTarget.DeployAsync(package);
                // The second deploy of the same package must not reach Deploy again.
                await services.DeployTarget.DeployAsync(package);
                services.DeployTarget.Unload(package.RuntimeEntityIdentity.RuntimeName, package.RuntimeEntityIdentity.EditorName);
                Assert.Equal(1, package.Deployed);
                Assert.Equal(1, package.Unloaded);
            }
        }

        [Fact]
        public async Task InteractiveComponents_EachKeepItsOwnToken()
        {
            using (var host = new PluginHost(typeof(NativeCompileSignature).Assembly))
            {
                var services = (TargetServices)host.TargetServices;
                var target = (LocalNativeExecutionTarget)services.ExecutionTarget;
                NativeInteractiveComponentBuiltPackage Component(string name) => new NativeInteractiveComponentBuiltPackage(Item(name + ".gcomp"),
                    target.TargetName, name, "/components/" + name, new[] { ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(name + ".gvi"), name) },
                    new ExtendedQualifiedName[0], new ExtendedQualifiedName[0], 1, new SpecAndQName[0]);

                var first = (NativeDeployedComponentPackage)await services.DeployTarget.DeployAsync(Component("Pumps"));
                var second = (NativeDeployedComponentPackage)await services.DeployTarget.DeployAsync(Component("Valves"));

                var components = NativeEngine.Instance.FindContext(target.LVContext).Components;
                // The names are sorted so the comparison does not depend on the engine's
                // dictionary order.
                Assert.Equal(new[] { "Pumps", "Valves" }, components.Values.Select(c => c.Name).OrderBy(n => n));
                // Each interactive component gets its own token, even when deployed one right
                // after the other.
                Assert.NotEqual(first.ComponentToken, second.ComponentToken);
            }
        }
    }
}
