using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataTypes.ValueConverters;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Information about an ActiveX enumerated type.
    /// </summary>
    public class ActiveXEnumTypeInformation
    {
        public ActiveXEnumTypeInformation(IReadOnlyCollection<string> displayValues, NativeTypeCode valueType, int numberOfEnumMembers, NIType underlyingTypeOfEnum, IEnumerable<object> values)
        {
            DisplayValues = displayValues;
            ValueType = valueType;
            NumberOfEnumMembers = numberOfEnumMembers;
            UnderlyingTypeOfEnum = underlyingTypeOfEnum;
            Values = values;
        }

        /// <summary>
        /// List of enumeration's display values.
        /// </summary>
        public IReadOnlyCollection<string> DisplayValues { get; set; }

        /// <summary>
        /// Native code of underlying type (long, float, double).
        /// </summary>
        public NativeTypeCode ValueType { get; }

        /// <summary>
        /// Number of enumeration values.
        /// </summary>
        public int NumberOfEnumMembers { get; }

        /// <summary>
        /// NIType of the underlying type of the enum.
        /// </summary>
        public NIType UnderlyingTypeOfEnum { get; }

        /// <summary>
        /// List of enumeration values.
        /// </summary>
        public IEnumerable<Object> Values { get; }
    }

    /// <summary>
    /// Extensions for methods that expose the <see cref="ActiveXLibraryManager"/>.
    /// </summary>
    public static class ActiveXLibraryManagerExtensions
    {
        /// <summary>
        /// Returns the <see cref="ActiveXLibraryManager"/> stored within the composition host specified.
        /// </summary>
        /// <param name="host">The composition host to get the <see cref="ActiveXLibraryManager"/> from.</param>
        /// <returns>The shared <see cref="ActiveXLibraryManager"/> instance stored within the <see cref="ICompositionHost"/> passed in.</returns>
        public static ActiveXLibraryManager GetActiveXLibraryManager(this ICompositionHost host)
        {
            // Returns the single shared instance, because the part is exported with the shared
            // creation policy.
            return host.GetSharedExportedValue<ActiveXLibraryManager>();
        }

        /// <summary>
        /// Creates an NIType for an ActiveX Refnum.
        /// </summary>
        /// <param name="libraryManager">ActiveXLibraryManager object</param>
        /// <param name="typeLibraryIdentifier">Guid of library.</param>
        /// <param name="majorVersion">Library's major version number.</param>
        /// <param name="minorVersion">Library's minor version number</param>
        /// <param name="classIdentifier">Guid of ActiveX coclass. </param>
        /// <param name="interfaceIdentifier">Guid of implemented interface.</param>
        /// <returns>The NIType representing an ActiveX Refnum. Unset is returned if the NIType could not be generated.</returns>
        public static NIType CreateNITypeForActiveXClass(this ActiveXLibraryManager libraryManager, Guid typeLibraryIdentifier, int majorVersion, int minorVersion, Guid classIdentifier, Guid interfaceIdentifier)
        {
            // Exact-version lookup. If that version is not installed the result is Unset, even
            // when another version of the library is.
            var library = libraryManager.FindLibrary(typeLibraryIdentifier, majorVersion, minorVersion);
            if (library != null)
            {
                // An empty classIdentifier makes FindClass search interface entries instead of
                // coclasses.
                var coClass = library.FindClass(interfaceIdentifier, classIdentifier);
                if (coClass == null)
                {
                    return NIType.Unset;
                }
                return coClass.CreateActiveXType(interfaceIdentifier);
            }
            return NIType.Unset;
        }

        /// <summary>
        /// Creates an NIType for an ActiveX Refnum.
        /// </summary>
        /// <param name="libraryManager">ActiveXLibraryManager object</param>
        /// <param name="typeLibraryIdentifier">GUID of library.</param>
        /// <param name="classIdentifier">GUID of ActiveX coclass. </param>
        /// <param name="interfaceIdentifier">GUID of implemented interface.</param>
        /// <returns>The NIType representing an ActiveX Refnum. Unset is returned if the NIType could not be generated.</returns>
        public static NIType CreateNITypeForActiveXClass(this ActiveXLibraryManager libraryManager, Guid typeLibraryIdentifier, Guid classIdentifier, Guid interfaceIdentifier)
        {
            // Uses whichever version FindLibrary ranks highest, so the resulting type describes
            // the newest installed version of the library.
            var library = libraryManager.FindLibrary(typeLibraryIdentifier);
            if (library != null)
            {
                var coClass = library.FindClass(interfaceIdentifier,classIdentifier);
                if (coClass == null)
                {
                    return NIType.Unset;
                }
                return coClass.CreateActiveXType(interfaceIdentifier);
            }
            return NIType.Unset;
        }

        /// <summary>
        /// Find the type library and the ActiveX coclass that correspond to an ActiveX refnum NIType.
        /// </summary>
        /// <param name="libraryManager">ActiveXLibraryManager object</param>
        /// <param name="activeXClassNIType">ActiveX refnum NIType.</param>
        /// <returns>The <see cref="ActiveXClass"/>. Null if the library could not be retrieved.</returns>
        public static ActiveXClass FindActiveXClassForNIType(this ActiveXLibraryManager libraryManager, NIType activeXClassNIType)
        {
            Guid typeLibraryGuid = ActiveXNITypeHelper.GetTypeLibraryGuid(activeXClassNIType);
            Guid coClassGuid = ActiveXNITypeHelper.GetCoClassGuid(activeXClassNIType);
            Guid interfaceGuid = ActiveXNITypeHelper.GetInterfaceGuid(activeXClassNIType);

            // Only the library GUID is used to pick the library; the version stored in the NIType
            // plays no part. Returns null if the library is missing or no class matches.
            return libraryManager.FindLibrary(typeLibraryGuid)?.FindClass(interfaceGuid, coClassGuid);
        }

        /// <summary>
        /// Gets enum names and underlying enum type for a method's enum parameter.
        /// </summary>
        /// <param name="libraryManager">ActiveXLibraryManager object</param>
        /// <param name="parameterType">NIType of parameter.</param>
        /// <param name="containingMethodType">NIType of method containing the enum.</param>
        /// <returns>Representation containing enum display values list, underlying enum type and list of enum values.</returns>
        public static ActiveXEnumTypeInformation GetEnumInformationForParameter(this ActiveXLibraryManager libraryManager, NIType parameterType, NIType containingMethodType)
        {

            // The enum is looked up on the class that declares the method, not on the method type
            // itself.
            var activeXOmidInfo = CreateActiveXOmidInfo(containingMethodType.GetDeclaringType(), libraryManager);

            string paramName = parameterType.IsParameter() ? parameterType.GetName() : string.Empty;


            return CreateActiveXEnumInformation(NativeActiveXLibrary.Instance.GetActiveXEnumInformationForParameter(activeXOmidInfo, containingMethodType.GetName(), paramName));

        }

        /// <summary>
        /// Gets enum names and underlying enum type for a property's enum value.
        /// </summary>
        /// <param name="libraryManager">ActiveXLibraryManager object</param>
        /// <param name="propertyType">NIType of property.</param>
        /// <param name="containingClassType">NIType of class containing the property.</param>
        /// <returns>Representation containing enum display values list, underlying enum type and list of enum values.</returns>
        public static ActiveXEnumTypeInformation GetEnumInformationForProperty(this ActiveXLibraryManager libraryManager, NIType propertyType, NIType containingClassType)
        {
            var activeXOmidInfo = CreateActiveXOmidInfo(containingClassType, libraryManager);

            return CreateActiveXEnumInformation(NativeActiveXLibrary.Instance.GetActiveXEnumInformationForProperty(activeXOmidInfo, propertyType.GetName()));
        }

        /// <summary>
        /// Create an enumeration information representation from a marshalable enum information.
        /// </summary>
        /// <param name="marshalableEnumInformation">Marshalable enum information.</param>
        /// <returns>Equivalent enum information representation.</returns>
        private static ActiveXEnumTypeInformation CreateActiveXEnumInformation(MarshalableEnumInformation marshalableEnumInformation)
        {
            // Arguments are evaluated left to right. Member names are therefore copied and their
            // native memory freed before GetUnderlyingEnumType can throw for an unsupported code.
            // Because CreateListOfEnumMemberNames frees what it reads, it must run only once per
            // structure.
            return new ActiveXEnumTypeInformation(marshalableEnumInformation.CreateListOfEnumMemberNames(), marshalableEnumInformation.GetEnumTypeNativeCode(), marshalableEnumInformation.NumberOfEnumMembers, GetUnderlyingEnumType(marshalableEnumInformation), GetEnumParameterValues(marshalableEnumInformation));
        }

        private static ActiveXOmidInfo CreateActiveXOmidInfo(NIType classType, ActiveXLibraryManager libraryManager)
        {
            // The implemented-interface list comes from the class found in the installed library.
            // Every other field is read straight from the NIType.
            var implementedListOfInterfaces = libraryManager.FindActiveXClassForNIType(classType)?.Interfaces.Select(x => x.InterfaceGuid) ?? Enumerable.Empty<Guid>();
            return new ActiveXOmidInfo {
                ClassName = classType.GetUserDefinedName(),
                LibraryName = ActiveXNITypeHelper.GetTypeLibraryName(classType),
                TypeLibraryGuid = ActiveXNITypeHelper.GetTypeLibraryGuid(classType),
                MajorVersion = ActiveXNITypeHelper.GetTypeLibraryMajorVersion(classType),
                MinorVersion = ActiveXNITypeHelper.GetTypeLibraryMinorVersion(classType),
                CoClassGuid = ActiveXNITypeHelper.GetCoClassGuid(classType),
                InterfaceGuid = ActiveXNITypeHelper.GetInterfaceGuid(classType),
                ImplementedInterfaces = implementedListOfInterfaces
            };
        }

        /// <summary>
        /// Marshals enum parameters to a list of enum values.
        /// </summary>
        /// <param name="enumInformationStructure">Structure containing enum information.</param>
        /// <returns>List of enum values.</returns>
        private static List<Object> GetEnumParameterValues(MarshalableEnumInformation enumInformationStructure)
        {
            // Each case copies exactly NumberOfEnumMembers elements of its width from
            // EnumMemberValues, so the count must match the native buffer.
            var numberofEnumMembers = enumInformationStructure.NumberOfEnumMembers;
            var enumParameterValues = new object[numberofEnumMembers];
            NativeTypeCode enumTypeNativeCode = enumInformationStructure.GetEnumTypeNativeCode();

            switch (enumTypeNativeCode)
            {
                // Marshal.Copy has no uint overload, so UInt32 members are read as int and keep
                // their bits. For example, 4294967295 is boxed as -1, while UnderlyingTypeOfEnum
                // still reports UInt32.
                case NativeTypeCode.Int32:
                case NativeTypeCode.UInt32:
                    {
                        var temporaryArray = new int[numberofEnumMembers];
                        Marshal.Copy(enumInformationStructure.EnumMemberValues, temporaryArray, 0, numberofEnumMembers);
                        // Array.Copy from a value-type array into object[] boxes each element.
                        Array.Copy(temporaryArray, enumParameterValues, numberofEnumMembers);
                        break;
                    }
                case NativeTypeCode.Single:
                    {
                        var temporaryArray = new Single[numberofEnumMembers];
                        Marshal.Copy(enumInformationStructure.EnumMemberValues, temporaryArray, 0, numberofEnumMembers);
                        Array.Copy(temporaryArray, enumParameterValues, numberofEnumMembers);
                        break;
                    }
                case NativeTypeCode.Double:
                    {
                        var temporaryArray = new double[numberofEnumMembers];
                        Marshal.Copy(enumInformationStructure.EnumMemberValues, temporaryArray, 0, numberofEnumMembers);
                        Array.Copy(temporaryArray, enumParameterValues, numberofEnumMembers);
                        break;
                    }
            };
            return enumParameterValues.ToList();
        }

        /// <summary>
        /// Create a list of enum member names from a structure that has information about an enum.
        /// </summary>
        /// <param name="marshalableEnumInformation">Structure containing enum information.</param>
        /// <returns>List of enum member names.</returns>
        private static List<String> CreateListOfEnumMemberNames(this MarshalableEnumInformation marshalableEnumInformation)
        {
            var listOfEnumMembers = new List<string>();

            // The native side passes an array of pointers, each one to a separately allocated ANSI
            // string.
            IntPtr rawEnumMemberNames = marshalableEnumInformation.EnumMemberNames;

            for (int memberNameIndex = 0; memberNameIndex < marshalableEnumInformation.NumberOfEnumMembers; memberNameIndex++)
            {
                // Reads one pointer-sized slot per member. In a 64-bit process, member 3 sits at
                // offset 24.
                IntPtr memberName = (IntPtr)Marshal.PtrToStructure(rawEnumMemberNames, typeof(IntPtr));
                listOfEnumMembers.Add(Marshal.PtrToStringAnsi(memberName));
                // Each string is freed as soon as it has been copied, so the native names are
                // consumed by this call.
                Marshal.FreeCoTaskMem(memberName);
                rawEnumMemberNames += IntPtr.Size; //We have an array of char arrays.
            }

            // The pointer array is freed last, after every slot has been read. The field itself is
            // not cleared.
            Marshal.FreeCoTaskMem(marshalableEnumInformation.EnumMemberNames);

            return listOfEnumMembers;
        }

        /// <summary>
        /// Gets the enumeration type native code for a marshalable enum information.
        /// </summary>
        /// <param name="marshalableEnumInformation">Marshalable enum information.</param>
        /// <returns>Native code of the enum type.</returns>
        private static NativeTypeCode GetEnumTypeNativeCode(this MarshalableEnumInformation marshalableEnumInformation)
        {
            // Cast without a range check. A code outside the known cases is only rejected later,
            // by GetUnderlyingEnumType.
            return (NativeTypeCode)marshalableEnumInformation.EnumTypeCode;
        }

        /// <summary>
        /// Get the NIType of a marshalable enum information.
        /// </summary>
        /// <param name="marshalableEnumInformation">Marshalable enum information.</param>
        /// <returns>NIType of the enum.</returns>
        private static NIType GetUnderlyingEnumType(MarshalableEnumInformation marshalableEnumInformation)
        {
            switch (marshalableEnumInformation.GetEnumTypeNativeCode())
            {
                case NativeTypeCode.Int32:
                    return PFTypes.Int32;
                case NativeTypeCode.UInt32:
                    return PFTypes.UInt32;
                case NativeTypeCode.Single:
                    return PFTypes.Single;
                case NativeTypeCode.Double:
                    return PFTypes.Double;
                // Int32, UInt32, Single and Double are the only accepted codes, the same ones
                // GetEnumParameterValues handles.
                default://should never come here
                    throw new NotSupportedException("Not supported enum type NativeTypeCode.");
            }
        }
    }
}
