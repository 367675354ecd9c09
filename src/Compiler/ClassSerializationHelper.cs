/*
 * Turns a class type into text. SerializeClassPrivateData writes the class's fields as a
 * serialized cluster type. SerializeClass decodes the flattened private-data bytes as UTF-8 and
 * passes them to SerializeCore. SerializeCore writes an XML class document: header properties, a
 * private-data item, one item per function, and finally the parent class's runtime name. All
 * property elements share the format in WriteProperty.
 */
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// This static class provides utilities for serializing classes into strings
    /// </summary>
    public static class ClassSerializationHelper
    {
        /// <summary>
        /// Serializes the private data of a class as a cluster of the data elements defined in the class.
        /// </summary>
        ///  <returns>Builder holding the serialized cluster type</returns>
        public static Utf8StringBuilder SerializeClassPrivateData(NIType type, IJsonTypeSerialization typeSerializer, IJsonSourceBasedTypeInfo typeInfo)
        {
            // Requires a class whose base type is neither void nor unset, or Verify throws an
            // argument error. The cluster built from the class fields is serialized and unescaped
            // before it is placed in a new builder.
            Verifier.Verify(type, (type.IsClass() && !type.GetBaseType().IsVoid() && !type.GetBaseType().IsUnset()), ExceptionGenerator.Argument, "The type should be an a class!");
            NIType fullCluster = TargetCommonTypes.CreateClusterFromClassFields(type);
            string serializedType = typeSerializer.BasicTypeFromNIType(fullCluster, false, typeInfo);
            serializedType = StringUtilities.UnescapeJsonQuotedStringWithBackslashes(serializedType);

            Utf8StringBuilder builder = new Utf8StringBuilder();
            builder.Append(serializedType);
            return builder;
        }

        /// <summary>
        /// Serializes a Class (as an NIType) to a string.
        /// </summary>
        public static Utf8StringBuilder SerializeClass(NIType type,
            Dictionary<string, NIType> functionNameToFunction, ManagedFlattenedObjectBuffer flattenedClassDataType, IJsonSourceBasedTypeInfo typeInfo, uint version)
        {
            // Unlike the private-data path, this check rejects only a void base type, not an unset
            // one.
            Verifier.Verify(type, (type.IsClass() && !type.GetBaseType().IsVoid()), ExceptionGenerator.Argument, "The type should be an a class!");

            byte[] flattenedData = flattenedClassDataType.RawBytes();
            // The flattened bytes become a string so they can be embedded as the value of the
            // flattened private-data property.
            string dataControlString = Encoding.UTF8.GetString(flattenedData, 0, flattenedData.Length);

            Utf8StringBuilder builder = new Utf8StringBuilder();
            SerializeCore(builder, type, functionNameToFunction, dataControlString, typeInfo, version);
            return builder;
        }

        private static void SerializeCore(Utf8StringBuilder builder, NIType type,
            Dictionary<string, NIType> functionNameToFunction, string dataControlString, IJsonSourceBasedTypeInfo typeInfo, uint version)
        {
            builder.Append("<?xml version='1.0' encoding='UTF-8'?>");
            // The version appears in hexadecimal in the root attribute and in decimal in the
            // source-version property. For example, 26 is written as 1A and as 26.
            builder.Append(string.Format(CultureInfo.CurrentCulture, "<LVClass LVVersion=\"{0:X}\">", version));
            WriteProperty(builder, "NI.Lib.SourceVersion", "Int", string.Format(CultureInfo.CurrentCulture, "{0:D}", version));
            WriteProperty(builder, "NI.Lib.Version", "Str", "1.0.0.0");
            WriteProperty(builder, "NI.LVClass.FlattenedPrivateDataCTL", "Bin", dataControlString);

            // The item name is the part of the user-defined name before the first dot, plus .ctl,
            // then XML-escaped. For example, A.B gives A.ctl, which is used for both Name and URL.
            string privateDataName = System.Security.SecurityElement.Escape(type.GetUserDefinedName().Split('.')[0] + ".ctl");
            builder.Append(string.Format(CultureInfo.CurrentCulture, "<Item Name=\"{0}\" Type=\"Class Private Data\" URL=\"{0}\">", privateDataName));
            WriteProperty(builder, "NI.LibItem.Scope", "Int", "2");
            builder.Append(string.Format(CultureInfo.CurrentCulture, "</Item>"));

            foreach (string functionName in type.GetFunctionNames())
            {
                // Every function name the type reports must have a key in the dictionary, or the
                // indexer throws KeyNotFoundException.
                NIType function = functionNameToFunction[functionName];
                WriteFunctionItem(builder, function, typeInfo);
            }

            // Some classes do not have a parent class. If the base type of this class
            // is not a class, there is no parent class we need to set.
            NIType baseType = type.GetBaseType();
            // Written after all function items, and only when the base type is a user-defined
            // class. The value is the base type's runtime name from typeInfo, escaped.
            if (PFTypes.IsUserDefinedClass(baseType))
            {
                WriteProperty(builder, "NI.LVClass.ParentClassNameNCG", "Str", System.Security.SecurityElement.Escape(typeInfo.GetRuntimeName(baseType)));
            }
            builder.Append("</LVClass>");
        }

        private static void WriteFunctionItem(Utf8StringBuilder builder, NIType function, IJsonSourceBasedTypeInfo typeInfo)
        {
            // Only the escaped function name and the static flag vary, and the flag is formatted
            // as True or False. The method scope is always 1.
            builder.Append(string.Format(CultureInfo.CurrentCulture, @"
            <Item Name=""{0}"" Type=""VI"">
                <Property Name=""NI.ClassItem.ExecutionSystem"" Type=""Int"">-1</Property>
                <Property Name=""NI.ClassItem.Flags"" Type=""Int"">0</Property>
                <Property Name=""NI.ClassItem.IsStaticMethod"" Type=""Bool"">{1}</Property>
                <Property Name=""NI.ClassItem.MethodScope"" Type=""UInt"">{2}</Property>
                <Property Name=""NI.ClassItem.Priority"" Type=""Int"">1</Property>
                <Property Name=""NI.ClassItem.State"" Type=""Int"">34078720</Property>
            </Item>
",
            System.Security.SecurityElement.Escape(function.GetUserDefinedName()),
            function.GetIsStatic(),
            "1"));
        }

        private static void WriteProperty(Utf8StringBuilder builder, string name, string type, string value)
        {
            builder.Append(string.Format(CultureInfo.CurrentCulture, @"<Property Name=""{0}"" Type=""{1}"">{2}</Property>", name, type, value));
        }
    }
}
