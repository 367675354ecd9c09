// Stand-in for the runtime engine's managed wrapper: the engine's name for a running VI.
using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.Restricted.NativeTarget.Runtime
{
    /// <summary>How the runtime engine names a loaded VI or clone when it calls back.</summary>
    public struct MarshallableExecutableId
    {
        public MarshallableExecutableId(string name, int cloneNumber, NativeLVContext context, string componentName)
        {
            Name = name;
            CloneNumber = cloneNumber;
            Context = context;
            ComponentName = componentName;
        }

        /// <summary>The runtime name of the VI.</summary>
        public string Name { get; }

        /// <summary>0 for the VI itself, else the clone's number.</summary>
        public int CloneNumber { get; }

        /// <summary>The context the VI is loaded into.</summary>
        public NativeLVContext Context { get; }

        /// <summary>The runtime name of the component the VI belongs to.</summary>
        public string ComponentName { get; }

        /// <summary>The id under the VI's editor name on the target <paramref name="targetName"/>.</summary>
        public NativeExecutableId ToManagedEditorId(QualifiedName targetName) =>
            new NativeExecutableId(ExtendedQualifiedNameHelper.RuntimeNameToEditorName(Name, targetName), CloneNumber, Context, ComponentName);

        /// <summary>The id under the VI's runtime name.</summary>
        public NativeExecutableId ToManagedRuntimeId() => new NativeExecutableId(Name, CloneNumber, Context, ComponentName);
    }
}
