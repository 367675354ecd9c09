// Stand-in for the runtime engine's managed side: what the type serializer asks about source-based types.
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Answers the type serializer's questions about types defined in source (classes).</summary>
    public interface IJsonSourceBasedTypeInfo
    {
        /// <summary>The name the runtime engine knows the type by.</summary>
        string GetRuntimeName(NIType sourceBasedType);

        /// <summary>The information for the types the given type uses, or null.</summary>
        IJsonSourceBasedTypeInfo GetChildTypeInfo(NIType sourceBasedType);
    }
}
