using System;
using NationalInstruments.DataTypes;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Marshaling;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// EventArgs for native probe hit events.
    /// </summary>
    public class NativeProbeHitEventArgs : ProbeHitEventArgs
    {
        /// <summary>
        /// Both the buffer and the type are captured when the probe is hit, so every property reads
        /// this snapshot instead of live data.
        /// </summary>
        private readonly NativeDataType _cachedResultType;
        private readonly NativeDataBuffer _cachedResult;

        internal NativeProbeHitEventArgs(string probeId, int cloneId, NativeDataBuffer cachedValue, NativeDataType cachedValueType) : base(probeId, cloneId)
        {
            _cachedResult = cachedValue;
            _cachedResultType = cachedValueType;
        }

        /// <summary>
        /// Returns the value converted to a managed type.
        /// </summary>
        public override object SignalData => _cachedResult.GetManagedValue();

        /// <summary>
        /// Returns the NI Type of the current buffer data.
        /// </summary>
        public NIType DataType => _cachedResult.GetNITypeFromNativeDataType(_cachedResultType);

        /// <summary>
        /// Gets the type code for the data in the this instances buffer.
        /// </summary>
        public NativeTypeCode DataTypeCode => _cachedResult.DataTypeCode;

        /// <summary>
        /// Given a custom data reader, read the data in the internal data.
        /// </summary>
        public bool TryGetManagedValueUsingCustomReader(BufferToRawDataCopier customDataReader, out object value)
        {
            // The reader decides how the raw buffer is copied. False means no value was produced.
            return _cachedResult.TryGetManagedValueUsingCustomReader(customDataReader, out value);
        }
    }
}
