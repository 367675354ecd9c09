// Stand-in for the runtime engine's managed side: writes types as the text the engine reads.
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Writes a type as type text for the runtime engine, and reads such text back.</summary>
    public interface IJsonTypeSerialization
    {
        /// <summary>The type as a JSON string literal holding its type text.</summary>
        string BasicTypeFromNIType(NIType type, IJsonSourceBasedTypeInfo typeInfo);

        /// <summary>As above; <paramref name="includeTypedefNames"/> false leaves typedef names out.</summary>
        string BasicTypeFromNIType(NIType type, bool includeTypedefNames, IJsonSourceBasedTypeInfo typeInfo);

        /// <summary>The type text of a native call's parameter (of its data type) or of a bare return type.</summary>
        string BasicTypeFromIParameterInfo(NIType parameterInfo, IJsonSourceBasedTypeInfo typeInfo);

        /// <summary>The type that type text describes.</summary>
        NIType NITypeFromTypeText(string typeText);
    }
}
