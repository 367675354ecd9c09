// Stand-in for the host framework's DotNetNITypeHelper: refnums of .NET classes, marked by the
// attribute naming their assembly.
namespace NationalInstruments.DataTypes
{
    public static class DotNetNITypeHelper
    {
        public const string AssemblyFullNameAttributeName = "NI.DotNetAssemblyFullName";
        public const string AssemblyPathAttributeName = "NI.DotNetAssemblyPath";

        public static bool IsDotNetRefnum(this NIType type) => type.TryGetAttributeValue(AssemblyFullNameAttributeName) != null;
    }
}
