// Stand-in for the host framework's DotNetTypeParseHelperDeprecated: the assembly of a .NET refnum.
namespace NationalInstruments.DataTypes
{
    public static class DotNetTypeParseHelperDeprecated
    {
        public static string GetAssemblyFullName(NIType refnumType) => refnumType.GetAttributeValue(DotNetNITypeHelper.AssemblyFullNameAttributeName).Value as string ?? string.Empty;

        public static string GetAssemblyPath(NIType refnumType) => refnumType.GetAttributeValue(DotNetNITypeHelper.AssemblyPathAttributeName).Value as string ?? string.Empty;
    }
}
