// Stand-in for the runtime engine's managed side: turns an engine type description into an NIType.
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Visits an engine type description and builds the NIType it describes.</summary>
    public class NativeDataTypeToNITypeVisitor
    {
        private readonly IJsonTypeSerialization _serializer;
        private readonly NativeJsonTypeSerialization _refnumHelpers;

        public NativeDataTypeToNITypeVisitor(NativeJsonTypeSerialization serializer)
        {
            _serializer = serializer ?? JsonTypeSerialization.Default;
            _refnumHelpers = serializer;
        }

        /// <summary>The type built by the last visit.</summary>
        public NIType NIType { get; private set; }

        public void Visit(NativeDataType nativeDataType)
        {
            var engine = Engine.NativeEngine.Instance;
            var type = engine.FindType(nativeDataType.TdrPointer);
            // A refnum is the type the refnum helper that takes it gives, when there is one.
            NIType refnumType = type.Kind == "Refnum" && _refnumHelpers != null ? _refnumHelpers.GetRefnumNIType(nativeDataType) : NIType.Unset;
            NIType = refnumType.IsUnset() ? _serializer.NITypeFromTypeText(type.Text) : refnumType;
        }
    }
}
