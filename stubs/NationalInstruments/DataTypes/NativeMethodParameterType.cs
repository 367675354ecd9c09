// Stand-in for the host framework's NativeMethodParameterType: the special parameter types of native (library) methods.
namespace NationalInstruments.DataTypes
{
    public static class NativeMethodParameterType
    {
        /// <summary>Adapts to the wired type; passed as a handle, by value.</summary>
        public static readonly NIType AdaptToTypeHandleByValue = PFTypes.Variant.MakeTypedef("AdaptToTypeHandleByValue");

        /// <summary>Adapts to the wired type; passed as a pointer to a handle.</summary>
        public static readonly NIType AdaptToTypePointerToHandle = PFTypes.Variant.MakeTypedef("AdaptToTypePointerToHandle");

        /// <summary>The attribute giving the minimum size of an array or string buffer parameter (a number or a parameter name).</summary>
        public const string MinimumSizeAttributeName = "MinimumSize";

        /// <summary>Whether the parameter type has a minimum size; <paramref name="minimumSize"/> gets it, or "" when none.</summary>
        public static bool IsMinimumSizeType(NIType type, out string minimumSize)
        {
            minimumSize = type.GetAttributeValue(MinimumSizeAttributeName).Value as string ?? string.Empty;
            return minimumSize.Length != 0;
        }
    }
}
