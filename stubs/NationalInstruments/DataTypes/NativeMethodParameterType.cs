// Stand-in for the host framework's NativeMethodParameterType: the special parameter types of native (library) methods.
namespace NationalInstruments.DataTypes
{
    public static class NativeMethodParameterType
    {
        /// <summary>Adapts to the wired type; passed as a handle, by value.</summary>
        public static readonly NIType AdaptToTypeHandleByValue = PFTypes.Variant.MakeTypedef("AdaptToTypeHandleByValue");

        /// <summary>Adapts to the wired type; passed as a pointer to a handle.</summary>
        public static readonly NIType AdaptToTypePointerToHandle = PFTypes.Variant.MakeTypedef("AdaptToTypePointerToHandle");
    }
}
