using System.Collections.Generic;
using System.Linq;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// The data a VI (or one of its clones) loaded in this process runs with: its data items, found
    /// by the names the compiler gave them, and the storage of each item.
    /// </summary>
    public sealed class LocalNativeDataspace : NativeDataspace
    {
        private readonly Dictionary<string, int> _dataItemNameToIndexMap;
        private readonly INativeDataItemStorage[] _dataItemStorageArray;

        private LocalNativeDataspace(VIReference viReference, LocalNativeExecutableFunction owner, Dictionary<string, int> dataItemNameToIndexMap, INativeDataItemStorage[] dataItemStorageArray)
            : base(viReference)
        {
            Owner = owner;
            _dataItemNameToIndexMap = dataItemNameToIndexMap;
            _dataItemStorageArray = dataItemStorageArray;
        }

        /// <summary>
        /// Creates the dataspace of a loaded VI.
        /// </summary>
        /// <param name="viReference">The engine's reference to the VI.</param>
        /// <param name="owner">The function that runs with this data.</param>
        /// <param name="dataItemNameToIndexMap">The index of each data item by its compiled name.</param>
        /// <param name="dataItemStorageArray">The storage of each data item, by index.</param>
        public static LocalNativeDataspace Create(VIReference viReference, LocalNativeExecutableFunction owner, Dictionary<string, int> dataItemNameToIndexMap, INativeDataItemStorage[] dataItemStorageArray)
        {
            return new LocalNativeDataspace(viReference, owner, dataItemNameToIndexMap, dataItemStorageArray);
        }

        /// <summary>
        /// The function that runs with this data (null for a clone's data until the clone is made).
        /// </summary>
        public LocalNativeExecutableFunction Owner { get; }

        /// <summary>
        /// The data of a clone: the same data items, each clone with its own copy of the item list.
        /// </summary>
        public override NativeDataspace Clone(VIReference cloneReference)
        {
            return new LocalNativeDataspace(cloneReference, null, new Dictionary<string, int>(_dataItemNameToIndexMap), _dataItemStorageArray.ToArray());
        }
    }
}
