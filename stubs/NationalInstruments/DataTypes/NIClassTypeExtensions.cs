// Stand-in for the host framework's queries on classes and their member functions.
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public static class NIClassTypeExtensions
    {
        /// <summary>Whether the type is a class defined by a user.</summary>
        public static bool IsUserDefinedClass(this NIType type) => PFTypes.IsUserDefinedClass(type);

        /// <summary>Whether the type is the root of all classes (which the stand-in writes as an unset base type).</summary>
        public static bool IsGObject(this NIType type) => type.IsUnset() || (type.IsClass() && type.GetName() == NITypeQueryExtensions.GObjectClassName);

        /// <summary>Whether a plug-in defines the type at the top level (marked "TopLevelPluginType").</summary>
        public static bool IsTopLevelPluginType(this NIType type) => type.GetAttributeValue("TopLevelPluginType").Value as bool? ?? false;

        /// <summary>Whether a plug-in defines the type (marked "PluginType", or a top-level plug-in type).</summary>
        public static bool IsPluginType(this NIType type) => (type.GetAttributeValue("PluginType").Value as bool? ?? false) || type.IsTopLevelPluginType();

        /// <summary>Whether the type's definition encapsulates its data (a class).</summary>
        public static bool IsEncapsulated(this NIType type) => type.IsClass();

        /// <summary>Whether a user named the type: a typedef or a user-defined class.</summary>
        public static bool IsUserDefinedNamed(this NIType type) => type.IsTypedef() || type.IsUserDefinedClass();

        /// <summary>Whether a member function dispatches on its class: it has a class parameter and is not static.</summary>
        public static bool IsDynamicDispatchMethod(this NIType function) =>
            function.IsFunction() && !function.GetIsStatic() && function.GetParameters().Any(p => p.GetDataType().IsClass());

        /// <summary>Whether a member function is static (marked "IsStatic").</summary>
        public static bool GetIsStatic(this NIType function) => function.GetAttributeValue("IsStatic").Value as bool? ?? false;

        /// <summary>The names of a class's member functions (its "FunctionNames" attribute).</summary>
        public static string[] GetFunctionNames(this NIType classType) => classType.GetAttributeValue("FunctionNames").Value as string[] ?? new string[0];
    }
}
