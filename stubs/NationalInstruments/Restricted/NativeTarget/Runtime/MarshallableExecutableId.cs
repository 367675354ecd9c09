// Stand-in for the runtime engine's managed wrapper: the engine's name for a running VI.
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
    }
}
