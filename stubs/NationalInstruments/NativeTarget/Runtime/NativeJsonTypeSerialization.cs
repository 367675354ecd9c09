// Stand-in for the runtime engine's managed side: the type serializer the host shares.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// The type serializer the host exports for the runtime engine. It imports the refnum helpers
    /// of the plug-ins: the one that takes a refnum type gives its runtime information when the
    /// type is written, and the engine's refnum types are turned back into NITypes by them.
    /// </summary>
    [Export(typeof(IJsonTypeSerialization))]
    public class NativeJsonTypeSerialization : JsonTypeSerialization
    {
        [ImportMany]
        public IEnumerable<IRefnumNativeExecutionJSONSerializerHelper> RefnumSerializerHelpers { get; set; } = Enumerable.Empty<IRefnumNativeExecutionJSONSerializerHelper>();

        [ImportMany]
        public IEnumerable<IRefnumNativeDataTypeToNITypeExecutionHelper> RefnumTypeHelpers { get; set; } = Enumerable.Empty<IRefnumNativeDataTypeToNITypeExecutionHelper>();

        protected override RefnumNativeExecutionInformation GetRefnumInformation(NIType type) =>
            RefnumSerializerHelpers.FirstOrDefault(h => h.HandlesRefnumType(type))?.GetNativeExecutionInformation(type);

        /// <summary>Refnums inside other types (cluster fields, array elements, variant data) come back through the helpers too.</summary>
        protected override NIType ReadRefnum(Dictionary<string, object> json)
        {
            using (var type = new NativeDataType(Engine.NativeEngine.Instance.NewType(Engine.EngineJson.Write(json)), NativeRuntimeExecutionLibrary.Instance))
            {
                return GetRefnumNIType(type);
            }
        }

        /// <summary>The NIType the first refnum helper that takes the engine's refnum type gives, or unset.</summary>
        public NIType GetRefnumNIType(NativeDataType nativeDataType) =>
            RefnumTypeHelpers.Select(h => h.GetNIType(nativeDataType, this)).FirstOrDefault(t => !t.IsUnset());
    }
}
