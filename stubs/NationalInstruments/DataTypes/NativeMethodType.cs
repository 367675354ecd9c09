// Stand-in for the host framework's NativeMethodType: queries of method types made by NativeMethodTypeBuilder.
namespace NationalInstruments.DataTypes
{
    public static class NativeMethodType
    {
        internal const string LibraryPathAttribute = "LibraryPath";

        /// <summary>The library name that stands for the runtime itself.</summary>
        public const string AppLibraryName = "LabVIEW";

        public static bool IsNativeMethodType(this NIType type) => type.IsFunction() && type.GetAttributeValue(LibraryPathAttribute).Value != null;

        public static string GetLibraryPath(this NIType type) => type.GetAttributeValue(LibraryPathAttribute).Value as string;

        /// <summary>Whether the library path is given on the diagram rather than in the method type.</summary>
        public static bool GetSpecifyPathOnDiagram(this NIType type) => type.GetAttributeValue("SpecifyPathOnDiagram").Value as bool? ?? false;

        public static string GetReserveCallbackMethodName(this NIType type) => type.GetAttributeValue("ReserveCallback").Value as string;

        public static string GetUnreserveCallbackMethodName(this NIType type) => type.GetAttributeValue("UnreserveCallback").Value as string;

        public static string GetAbortCallbackMethodName(this NIType type) => type.GetAttributeValue("AbortCallback").Value as string;

        public static NativeMethodThreadingRestriction GetThreadingRestriction(this NIType type) =>
            type.GetAttributeValue("ThreadingRestriction").Value as NativeMethodThreadingRestriction? ?? NativeMethodThreadingRestriction.AnyThread;

        public static System.Runtime.InteropServices.CallingConvention GetNativeCallingConvention(this NIType type) =>
            type.GetAttributeValue("CallingConvention").Value as System.Runtime.InteropServices.CallingConvention? ?? System.Runtime.InteropServices.CallingConvention.StdCall;

        public static NativeMethodErrorCheckingLevel GetErrorCheckingLevel(this NIType type) =>
            type.GetAttributeValue("ErrorCheckingLevel").Value as NativeMethodErrorCheckingLevel? ?? NativeMethodErrorCheckingLevel.Default;

        public static NativeMethodStringEncoding GetStringEncoding(this NIType type) =>
            type.GetAttributeValue("StringEncoding").Value as NativeMethodStringEncoding? ?? NativeMethodStringEncoding.Unset;

        /// <summary>The library path with its wildcards ("*" for the platform's word size) filled in.</summary>
        public static string GetLibraryPathWithWildcardsResolved(this NIType type) =>
            (GetLibraryPath(type) ?? string.Empty).Replace("*", System.IntPtr.Size == 8 ? "64" : "32");
    }
}
