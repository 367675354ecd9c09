// Stand-in for the host framework's refnum helper contract: a part that turns the engine's refnum types it takes back into NITypes.
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Turns a refnum type of the runtime engine back into an NIType; the runtime side imports every
    /// such part and takes the first answer that is not <see cref="NIType.Unset"/>.
    /// </summary>
    public interface IRefnumNativeDataTypeToNITypeExecutionHelper
    {
        /// <summary>The NIType of the engine's refnum type, or <see cref="NIType.Unset"/> for a refnum this helper does not take.</summary>
        NIType GetNIType(NativeDataType nativeDataType, IJsonTypeSerialization serializer);
    }
}
