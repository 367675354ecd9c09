// Stand-in for the host framework's NativeMethodType: queries of method types made by NativeMethodTypeBuilder.
namespace NationalInstruments.DataTypes
{
    public static class NativeMethodType
    {
        internal const string LibraryPathAttribute = "LibraryPath";

        /// <summary>The library name that stands for the runtime itself.</summary>
        public const string AppLibraryName = "LabVIEW";

        public static bool IsNativeMethodType(NIType type) => type.IsFunction() && type.GetAttributeValue(LibraryPathAttribute) != null;

        public static string GetLibraryPath(NIType type) => type.GetAttributeValue(LibraryPathAttribute) as string;
    }
}
