using System;
using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>A local execution target on a composition over the plug-in, and the identities of items deployed to it.</summary>
    internal sealed class LocalTargetFixture : IDisposable
    {
        public static readonly QualifiedName TargetName = new QualifiedName(new[] { "Project", "My Computer" });

        public LocalTargetFixture()
        {
            // Composing this test assembly as well as the plug-in brings in test parts such as the
            // allowed-library list.
            Host = new CompositionHost(typeof(LocalNativeExecutionTarget).Assembly, typeof(LocalTargetFixture).Assembly);
            // Opening a VI by name through this target always fails with an argument error.
            Target = new LocalNativeExecutionTarget(TargetName, Host, "project-guid", NoOpenByName,
                JsonTypeSerialization.Default, () => "project path", name => null, () => true, name => false);
        }

        public CompositionHost Host { get; }

        public LocalNativeExecutionTarget Target { get; }

        /// <summary>
        /// Refuses every open: the reference comes back as zero and the result is an argument
        /// error.
        /// </summary>
        private static MgErr NoOpenByName(string viName, string componentName, bool isComponentRefThisComponentRef, bool restrictToVISourceMoc, out VIReference viReference)
        {
            viReference = VIReference.Zero;
            return MgErr.MgArgErr;
        }

        /// <summary>The identity of an item named <paramref name="name"/> in <paramref name="component"/> as this target names it.</summary>
        public static Identity IdentityOf(string name, string component = "App") => new Identity(component + "::" + name, component);

        /// <summary>
        /// Wraps the text as a UTF-8 string in a flattened object buffer.
        /// </summary>
        public static ManagedFlattenedObjectBuffer Buffer(string text)
        {
            var builder = new Utf8StringBuilder();
            builder.Append(text);
            return new ManagedFlattenedObjectBuffer(builder);
        }

        /// <summary>The id of the deployed VI (clone 0) of the identity.</summary>
        public NativeExecutableId IdOf(Identity identity) => new NativeExecutableId(identity.EditorName, Target.LVContext, identity.ComponentName);

        /// <summary>
        /// The target is uninitialized first, while the host it was composed on is still alive.
        /// </summary>
        public void Dispose()
        {
            Target.Uninitialize();
            Host.Dispose();
        }

        internal sealed class Identity : IRuntimeEntityIdentity
        {
            public Identity(string runtimeName, string componentName, QualifiedName targetName = null)
            {
                RuntimeName = runtimeName;
                ComponentName = componentName;
                // The editor name is derived from the runtime name relative to the target, which
                // is Project, My Computer unless another is given; IdentityOf("data.txt") gives
                // the runtime name App::data.txt.
                EditorName = Core.ExtendedQualifiedNameHelper.RuntimeNameToEditorName(runtimeName, targetName ?? TargetName);
            }

            public string RuntimeName { get; }

            public string EditorName { get; }

            public string ComponentName { get; }

            public override string ToString() => RuntimeName;
        }
    }
}
