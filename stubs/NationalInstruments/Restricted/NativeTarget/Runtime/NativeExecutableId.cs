// Stand-in for the runtime engine's managed wrapper: the managed name of a VI or clone in a context.
using System;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.Restricted.NativeTarget.Runtime
{
    /// <summary>Names a VI (clone number 0) or one of its clones loaded in an engine context.</summary>
    public sealed class NativeExecutableId : IEquatable<NativeExecutableId>
    {
        public NativeExecutableId(string name, int cloneNumber, NativeLVContext context, string compiledComponentName)
        {
            Name = name;
            CloneNumber = cloneNumber;
            Context = context;
            CompiledComponentName = compiledComponentName;
        }

        /// <summary>The id of the VI itself (clone number 0).</summary>
        public NativeExecutableId(string name, NativeLVContext context, string compiledComponentName)
            : this(name, 0, context, compiledComponentName)
        {
        }

        public string Name { get; }

        /// <summary>True for a clone of a reentrant VI.</summary>
        public bool IsClone => CloneNumber != 0;

        public int CloneNumber { get; }

        public NativeLVContext Context { get; }

        public string CompiledComponentName { get; }

        public bool Equals(NativeExecutableId other) =>
            other != null && Name == other.Name && CloneNumber == other.CloneNumber && Context == other.Context
            && CompiledComponentName == other.CompiledComponentName;

        public override bool Equals(object obj) => Equals(obj as NativeExecutableId);

        public override int GetHashCode() => (Name ?? string.Empty).GetHashCode() ^ CloneNumber ^ Context.GetHashCode();

        public override string ToString() => CloneNumber == 0 ? Name : $"{Name}:{CloneNumber}";
    }
}
