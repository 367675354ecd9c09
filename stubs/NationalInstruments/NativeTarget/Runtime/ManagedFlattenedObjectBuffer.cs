// Stand-in for the runtime engine's managed wrapper: a flattened object copied into managed memory.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A flattened object (compiled VI or class) as managed bytes; equal when the bytes are.</summary>
    [Serializable]
    public sealed class ManagedFlattenedObjectBuffer : IEquatable<ManagedFlattenedObjectBuffer>
    {
        private readonly byte[] _bytes;

        /// <summary>Copies the bytes out of an engine buffer (which stays the caller's to free).</summary>
        public ManagedFlattenedObjectBuffer(NativeFlattenedObjectBuffer buffer, NativeDataLibrary library)
        {
            _bytes = new byte[library.NativeInstance.Engine.DSGetHandleSize(buffer.Value)];
            Marshal.Copy(Marshal.ReadIntPtr(buffer.Value), _bytes, 0, _bytes.Length);
        }

        /// <summary>Takes the UTF-8 bytes of the built text.</summary>
        public ManagedFlattenedObjectBuffer(Utf8StringBuilder builder)
        {
            _bytes = Encoding.UTF8.GetBytes(builder.ToString());
        }

        /// <summary>A copy of the bytes.</summary>
        public byte[] RawBytes() => (byte[])_bytes.Clone();

        /// <summary>Copies the bytes into a new engine handle, which the engine owns once loaded.</summary>
        public NativeFlattenedObjectBuffer AllocateNativeFlattenedObjectBuffer(NativeDataLibrary library)
        {
            IntPtr handle = library.DSNewHandle(_bytes.Length);
            Marshal.Copy(_bytes, 0, Marshal.ReadIntPtr(handle), _bytes.Length);
            return new NativeFlattenedObjectBuffer(handle);
        }

        public bool Equals(ManagedFlattenedObjectBuffer other) => other != null && _bytes.SequenceEqual(other._bytes);

        public override bool Equals(object obj) => Equals(obj as ManagedFlattenedObjectBuffer);

        public override int GetHashCode() => _bytes.Aggregate(17, (hash, b) => unchecked(hash * 31 + b));
    }
}
