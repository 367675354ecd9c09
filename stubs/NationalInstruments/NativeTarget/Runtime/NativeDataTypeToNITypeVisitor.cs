// Stand-in for the runtime engine's managed side: turns an engine type description into an NIType.
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Visits an engine type description and builds the NIType it describes.</summary>
    public class NativeDataTypeToNITypeVisitor
    {
        private readonly IJsonTypeSerialization _serializer;

        public NativeDataTypeToNITypeVisitor(NativeJsonTypeSerialization serializer)
        {
            _serializer = serializer ?? JsonTypeSerialization.Default;
        }

        /// <summary>The type built by the last visit.</summary>
        public NIType NIType { get; private set; }

        public void Visit(NativeDataType nativeDataType)
        {
            var engine = Engine.NativeEngine.Instance;
            NIType = _serializer.NITypeFromTypeText(engine.FindType(nativeDataType.TdrPointer).Text);
        }
    }
}
