// Stand-in for the runtime engine's managed side: a data item whose last values are kept in a buffer the panel reads.
using System;

namespace NationalInstruments.NativeTarget.Runtime
{
    [Serializable]
    public class BufferedNativeDataItemStorage : INativeDataItemStorage, IEquatable<BufferedNativeDataItemStorage>
    {
        public BufferedNativeDataItemStorage(Type storageType, int bufferSize)
        {
            StorageType = storageType;
            BufferSize = bufferSize;
        }

        /// <summary>The CLR type of each value.</summary>
        public Type StorageType { get; }

        /// <summary>How many values the buffer keeps.</summary>
        public int BufferSize { get; }

        public bool IsBuffered => true;

        public bool Equals(BufferedNativeDataItemStorage other) => other != null && StorageType == other.StorageType && BufferSize == other.BufferSize;

        public override bool Equals(object obj) => Equals(obj as BufferedNativeDataItemStorage);

        public override int GetHashCode() => (StorageType?.GetHashCode() ?? 0) ^ BufferSize;
    }
}
