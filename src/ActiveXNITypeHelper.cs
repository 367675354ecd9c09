using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using System;
using System.Linq;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Helper class for working with ActiveX types
    /// </summary>
    public static class ActiveXNITypeHelper
    {
        #region Constants
        /// <summary>
        /// Static readonly fields initialize in textual order, so these must stay above
        /// EmptyActiveXType. Its initializer reads them through AddActiveXRefnumAttributes and
        /// would otherwise see null names. These names identify a type as ActiveX, so the writer
        /// and the readers below must use the same strings.
        /// </summary>
        private static readonly string _refnumAttributeName = "NI.ActiveXRefnum";
        private static readonly string _typeLibraryAttributeName = "NI.ActiveXRefnum_Library_Name";
        private static readonly string _typeLibraryMajorVersionAttributeName = "NI.ActiveXRefnum_Library_Major_Version";
        private static readonly string _typeLibraryMinorVersionAttributeName = "NI.ActiveXRefnum_Library_Minor_Version";
        private static readonly string _typeLibraryGuidAttributeName = "NI.ActiveXRefnum_Library_Guid";
        private static readonly string _interfaceGuidAttributeName = "NI.ActiveXRefnum_Library_Interface_Guid";
        private static readonly string _coclassGuidAttributeName = "NI.ActiveXRefnum_Library_CoClass_Guid";
        private static readonly string _isEnumTypeAttributeName = "NI.ActiveXRefnum_IsEnumType";
        private static readonly string _activeXMethodAttributeName = "NI.ActiveXMethod";

        /// <summary>
        /// The name of the Type Keyword Provider for ActiveX
        /// </summary>
        public const string ActiveXTypeKeywordProvider = "NI.ActiveX";
        #endregion

        #region Public Methods

        /// <summary>
        /// EmptyActiveXType is a system level native compiler type used by the native compiler to determine whether the use of ActiveX functions is allowed
        /// in a VI or whether ActiveX functions must be overridden.
        /// </summary>
        public static readonly NIType EmptyActiveXType =
            CreatePlaceholderActiveXType(Guid.Empty, Guid.Empty, Guid.Empty);
        #endregion

        #region Private Methods
        /// <summary>
        /// Lazy&lt;T&gt; builds the type on first use and, in its default mode, builds it only once
        /// across threads. PlaceholderMethod therefore returns one instance for IsActiveXMethod to
        /// compare against.
        /// </summary>
        private static readonly Lazy<NIType> _placeHolderMethod = new Lazy<NIType>(() =>
        {
            NIFunctionBuilder builder = PFTypes.Factory.DefineFunction("NI.PlaceholderActiveXMethod");
            builder.DeclaringTypeBuilder = PFTypes.GenericRefnum.DefineClassFromExisting();
            return builder.CreateType();
        });
        #endregion

        #region ActiveX type attributes

        /// <summary>
        /// Placeholder type for ActiveX methods.  This placeholder type is used when ActiveX executions are overridden
        /// and provides type information.
        /// </summary>
        public static NIType PlaceholderMethod { get { return _placeHolderMethod.Value; } }

        /// <summary>
        /// This will return true if the type is an ActiveX class
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>If the type is an ActiveX class or not</returns>
        public static bool HasActiveXAttribute(this NIType type)
        {
            // Only class types count, and only the presence of the marker is checked, not its
            // value.
            if (type.IsClass())
            {
                return type.TryGetAttributeValue(_refnumAttributeName) != null;
            }
            return false;
        }

        /// <summary>
        /// This will return if an ActiveX is of Refnum type.  It does not actually indicate where this
        /// type is indeed refnum type.
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>If the type is an ActiveX class or not</returns>
        public static bool IsActiveXRefnum(this NIType type)
        {
            // A type needs both the generic refnum attributes and the ActiveX marker.
            // AddActiveXRefnumAttributes adds both.
            return type.HasRefnumAttribute() && type.HasActiveXAttribute();
        }

        /// <summary>
        /// Adds the ActiveX attribute to the given attributed type builder
        /// </summary>
        /// <param name="attributedBuilder">The attributed type which to add the attributes</param>
        /// <param name="typeLibraryName">The name of the type library</param>
        /// <param name="typeLibraryIdentifier">The GUID of the type library</param>
        /// <param name="majorVersion">The major version of the type library</param>
        /// <param name="minorVersion">The minor version of the type library</param>
        /// <param name="interfaceIdentifier">The GUID of the interface</param>
        /// <param name="classIdentifier">The GUID of the class</param>
        public static void AddActiveXRefnumAttributes(NIAttributedBaseBuilder attributedBuilder, string typeLibraryName, Guid typeLibraryIdentifier, int majorVersion, int minorVersion, Guid interfaceIdentifier, Guid classIdentifier)
        {
            // The getters below cast these values without checks, so a type meant for them needs
            // every attribute added here.
            attributedBuilder.AddRefnumAttributes(RefnumOrTag.Refnum);
            attributedBuilder.AddAttribute(_refnumAttributeName, true, true);
            attributedBuilder.AddAttribute(_typeLibraryAttributeName, typeLibraryName, true);
            attributedBuilder.AddAttribute(_typeLibraryMajorVersionAttributeName, majorVersion, true);
            attributedBuilder.AddAttribute(_typeLibraryMinorVersionAttributeName, minorVersion, true);
            attributedBuilder.AddAttribute(_typeLibraryGuidAttributeName, typeLibraryIdentifier, true);
            attributedBuilder.AddAttribute(_interfaceGuidAttributeName, interfaceIdentifier, true);
            attributedBuilder.AddAttribute(_coclassGuidAttributeName, classIdentifier, true);
            PFTypes.AddTypeKeywordProviderAttribute(attributedBuilder, ActiveXTypeKeywordProvider);
        }

        /// <summary>
        /// Adds the attribute for the Enum data type to an NIAttributedBaseBuilder object
        /// </summary>
        /// <param name="attributedBuilder">The attribute type builder to add the attribute</param>
        public static void AddEnumTypeAttribute(NIAttributedBaseBuilder attributedBuilder)
        {
            attributedBuilder.AddAttribute(_isEnumTypeAttributeName, true, true);
        }

        /// <summary>
        /// Gets the major version of the type library
        /// </summary>
        /// <param name="activeXRefnumType">The NIType</param>
        /// <returns>The major version of the type library</returns>
        public static int GetTypeLibraryMajorVersion(this NIType activeXRefnumType)
        {
            // Assumes the value was stored as an int by AddActiveXRefnumAttributes. Only call this
            // on ActiveX refnum types.
            return (int)activeXRefnumType.GetAttributeValue(_typeLibraryMajorVersionAttributeName).Value;
        }

        /// <summary>
        /// Gets the minor version of the type library
        /// </summary>
        /// <param name="activeXRefnumType">The NIType</param>
        /// <returns>The minor version of the type library</returns>
        public static int GetTypeLibraryMinorVersion(this NIType activeXRefnumType)
        {
            return (int)activeXRefnumType.GetAttributeValue(_typeLibraryMinorVersionAttributeName).Value;
        }

        /// <summary>
        /// Gets the name of the type library
        /// </summary>
        /// <param name="activeXRefnumType">The NIType</param>
        /// <returns>The name of the type library</returns>
        public static string GetTypeLibraryName(this NIType activeXRefnumType)
        {
            return (string)activeXRefnumType.GetAttributeValue(_typeLibraryAttributeName).Value;
        }

        /// <summary>
        /// Gets the name of first implemented interface
        /// </summary>
        /// <param name="activeXRefnumType">The NIType</param>
        /// <returns>The name of the first implemented interface</returns>
        public static string GetNameOfFirstInterface(this NIType activeXRefnumType)
        {
            // A type with no interfaces gives an empty string instead of letting First throw.
            if (!activeXRefnumType.GetInterfaces().Any())
            {
                return string.Empty;
            }
            return activeXRefnumType.GetInterfaces().First().GetUserDefinedName();
        }

        /// <summary>
        /// Gets the GUID of the coclass
        /// </summary>
        /// <param name="activeXRefnumType">The NIType</param>
        /// <returns>The GUID of the coclass</returns>
        public static Guid GetCoClassGuid(this NIType activeXRefnumType)
        {
            return (Guid)activeXRefnumType.GetAttributeValue(_coclassGuidAttributeName).Value;
        }

        /// <summary>
        /// Gets the GUID of the first implemented interface
        /// </summary>
        /// <param name="activeXRefnumType">The NIType</param>
        /// <returns>The GUID of the first implemented interface</returns>
        public static Guid GetInterfaceGuid(this NIType activeXRefnumType)
        {
            return (Guid)activeXRefnumType.GetAttributeValue(_interfaceGuidAttributeName).Value;
        }

        /// <summary>
        /// Gets the GUID of the type library
        /// </summary>
        /// <param name="activeXRefnumType">The NIType</param>
        /// <returns>The GUID of the type library</returns>
        public static Guid GetTypeLibraryGuid(this NIType activeXRefnumType)
        {
            return (Guid)activeXRefnumType.GetAttributeValue(_typeLibraryGuidAttributeName).Value;
        }

        /// <summary>
        /// Checks to see if the <paramref name="activeXType"/> is an enum.
        /// </summary>
        /// <param name="activeXType">The Nitype to check.</param>
        /// <returns>True if the type is marked as an enum</returns>
        public static bool HasEnumTypeAttribute(this NIType activeXType)
        {
            // An absent attribute means the type is not an enum. A present one returns its stored
            // value.
            var enumTypeAttributeValue = activeXType.TryGetAttributeValue(_isEnumTypeAttributeName);
            if (enumTypeAttributeValue != null)
            {
                return (bool)enumTypeAttributeValue.Value.Value;
            }
            return false;
        }
        #endregion

        #region ActiveX method types

        /// <summary>
        /// Creates an ActiveX NIType that can be used in the native  compiler for method calls.
        /// </summary>
        /// <param name="functionType">The underlying function type that represents the ActiveX method</param>
        /// <returns>The NIType that can be used in the native compiler</returns>
        public static NIType CreateActiveXMethodTypeForMethodCall(NIType functionType)
        {
            Log.Assert(7691045, functionType.IsFunction(), "Input NIType should be of function type.");

            // Keeps the function signature and adds the method marker that IsActiveXMethod checks.
            var builder = functionType.DefineAttributed();
            builder.AddAttribute(_activeXMethodAttributeName, true, true);
            return builder.CreateType().AddDoesNotImplementMocCompilerAttribute();
        }

        /// <summary>
        /// Creates a placeholder ActiveX NIType that can be used when an ActiveX method is executed out-of-process in the RT engine.
        /// </summary>
        public static NIType CreatePlaceholderActiveXType(Guid typeLibraryIdentifier, Guid interfaceIdentifier, Guid classIdentifier)
        {
            // Versions are fixed at 0.0, and the library name is the type name. EmptyActiveXType
            // passes Guid.Empty for all three identifiers.
            var attributedBuilder = PFTypes.Factory.DefineReferenceClass("NI.PlaceholderActiveXType").CreateType().DefineAttributed();
            AddActiveXRefnumAttributes(attributedBuilder, "NI.PlaceholderActiveXType", typeLibraryIdentifier, 0, 0, interfaceIdentifier, classIdentifier);
            return attributedBuilder.CreateType();
        }

        /// <summary>
        /// This will return true if the type is an ActiveX method
        /// </summary>
        /// <param name="functionType">The type to check</param>
        /// <returns>If the type is an ActiveX method or not</returns>
        public static bool IsActiveXMethod(this NIType functionType)
        {
            // The placeholder method is excluded even though it is an attributed function.
            // Otherwise, either the method marker or a declaring type that is an ActiveX refnum
            // qualifies, but only for attributed functions.
            return functionType.IsFunction() && functionType.IsAttributed() &&
                functionType.GetAttributedType() != PlaceholderMethod &&
                ((functionType.TryGetAttributeValue(_activeXMethodAttributeName) != null) ||
                functionType.GetDeclaringType().IsActiveXRefnum());
        }
        #endregion
    }
}
