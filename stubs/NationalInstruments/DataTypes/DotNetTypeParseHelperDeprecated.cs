// Stand-in for the host framework's DotNetTypeParseHelperDeprecated: the assembly of a .NET refnum, and the
// refnum type of a .NET type.
namespace NationalInstruments.DataTypes
{
    public static class DotNetTypeParseHelperDeprecated
    {
        public static string GetAssemblyFullName(NIType refnumType) => refnumType.GetAttributeValue(DotNetNITypeHelper.AssemblyFullNameAttributeName).Value as string ?? string.Empty;

        /// <summary>The refnum type of a .NET type: a reference class named as the type, naming its assembly.</summary>
        public static NIType ConvertDotNetTypeToNITypeDeprecated(this System.Type type)
        {
            var builder = PFTypes.Factory.DefineReferenceClass(type.FullName);
            builder.AddRefnumAttributes(RefnumOrTag.Refnum);
            builder.AddAttribute(DotNetNITypeHelper.AssemblyFullNameAttributeName, type.Assembly.FullName, true);
            builder.AddAttribute(DotNetNITypeHelper.AssemblyPathAttributeName, type.Assembly.Location, true);
            return builder.CreateType();
        }

        public static string GetAssemblyPath(NIType refnumType) => refnumType.GetAttributeValue(DotNetNITypeHelper.AssemblyPathAttributeName).Value as string ?? string.Empty;
    }
}
