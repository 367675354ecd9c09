// Stand-in for the runtime engine's managed side: a data item kept as one value of a CLR type.
using System;

namespace NationalInstruments.NativeTarget.Runtime
{
    [Serializable]
    public class BasicNativeDataItemStorage : INativeDataItemStorage, IEquatable<BasicNativeDataItemStorage>
    {
        public BasicNativeDataItemStorage(Type storageType)
        {
            StorageType = storageType;
        }

        /// <summary>The CLR type the value is kept as.</summary>
        public Type StorageType { get; }

        public bool IsBuffered => false;

        public bool Equals(BasicNativeDataItemStorage other) => other != null && other.GetType() == GetType() && StorageType == other.StorageType;

        public override bool Equals(object obj) => Equals(obj as BasicNativeDataItemStorage);

        public override int GetHashCode() => StorageType?.GetHashCode() ?? 0;
    }
}
