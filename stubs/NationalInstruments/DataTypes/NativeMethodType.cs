// Stand-in for the host framework's NativeMethodType: queries of method types made by NativeMethodTypeBuilder.
namespace NationalInstruments.DataTypes
{
    public static class NativeMethodType
    {
        internal const string LibraryPathAttribute = "LibraryPath";

        /// <summary>The library name that stands for the runtime itself.</summary>
        public const string AppLibraryName = "LabVIEW";

        public static bool IsNativeMethodType(this NIType type) => type.IsFunction() && type.GetAttributeValue(LibraryPathAttribute) != null;

        public static string GetLibraryPath(this NIType type) => type.GetAttributeValue(LibraryPathAttribute) as string;

        /// <summary>The library path with its "*" wildcard replaced by the process's bitness ("32" or "64").</summary>
        public static string GetLibraryPathWithWildcardsResolved(NIType type) =>
            GetLibraryPath(type)?.Replace("*", System.Environment.Is64BitProcess ? "64" : "32");

        /// <summary>Whether the library path is given on the diagram rather than in the method type.</summary>
        public static bool GetSpecifyPathOnDiagram(this NIType type) => type.GetAttributeValue("SpecifyPathOnDiagram") as bool? ?? false;

        public static string GetReserveCallbackMethodName(this NIType type) => type.GetAttributeValue("ReserveCallback") as string;

        public static string GetUnreserveCallbackMethodName(this NIType type) => type.GetAttributeValue("UnreserveCallback") as string;

        public static string GetAbortCallbackMethodName(this NIType type) => type.GetAttributeValue("AbortCallback") as string;
    }
}
