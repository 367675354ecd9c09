// Stand-in for the runtime engine's managed side: the type serializer (NIType to the engine's type text and back).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime.Engine;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Writes a type as the runtime engine's type text: a JSON object with "kind" (the type's
    /// kind name) and, by kind, "fields" [{name, type}], "element", "rank", "sizes", "signed",
    /// "wordLength", "integerWordLength", "overflow", "names", "underlying", "parameters",
    /// "runtimeName", and "name"/"typedef" for named types. Reads such text back.
    /// </summary>
    public class JsonTypeSerialization : IJsonTypeSerialization
    {
        /// <summary>The serializer to use when no other is at hand.</summary>
        public static JsonTypeSerialization Default { get; } = new JsonTypeSerialization();

        public string BasicTypeFromNIType(NIType type, IJsonSourceBasedTypeInfo typeInfo) => BasicTypeFromNIType(type, true, typeInfo);

        public string BasicTypeFromNIType(NIType type, bool includeTypedefNames, IJsonSourceBasedTypeInfo typeInfo)
        {
            var text = new StringBuilder();
            Write(text, type, includeTypedefNames, typeInfo);
            return Quote(text.ToString());
        }

        public string BasicTypeFromIParameterInfo(NIType parameterInfo, IJsonSourceBasedTypeInfo typeInfo) =>
            BasicTypeFromNIType(parameterInfo.IsParameter() ? parameterInfo.GetDataType() : parameterInfo, typeInfo);

        public NIType NITypeFromTypeText(string typeText) => Read((Dictionary<string, object>)EngineJson.Parse(typeText));

        /// <summary>Quotes and escapes text as a JSON string literal.</summary>
        public static string Quote(string text) => Core.JsonSerializationHelper.EscapeStringLiteral(text, true);

        /// <summary>
        /// The runtime information of a refnum type, from the refnum helper that takes it; null when
        /// none does (this serializer has no helpers; the host's composed one imports them).
        /// </summary>
        protected virtual RefnumNativeExecutionInformation GetRefnumInformation(NIType type) => null;

        /// <summary>
        /// Writes a refnum a helper takes as the engine's refnum type: its name (the flavor the
        /// engine knows it by), "refnumKind", and "refnumInfo" or "executionReference" as the
        /// helper gives them. A .NET refnum names its type ("assemblyQualifiedName").
        /// </summary>
        private bool WriteRefnum(StringBuilder text, NIType type, bool includeTypedefNames, IJsonSourceBasedTypeInfo typeInfo)
        {
            if (type.IsDotNetRefnum())
            {
                string assemblyQualifiedName = type.GetName() + ", " + DotNetTypeParseHelperDeprecated.GetAssemblyFullName(type);
                text.Append("{\"kind\":\"Refnum\",\"name\":\"DotNet\",\"assemblyQualifiedName\":").Append(Quote(assemblyQualifiedName)).Append('}');
                return true;
            }
            var information = GetRefnumInformation(type);
            if (information == null)
            {
                return false;
            }
            string name = information.Kind == RefnumKind.ActiveX ? "ActiveX" : type.GetName();
            text.Append("{\"kind\":\"Refnum\",\"name\":").Append(Quote(name))
                .Append(",\"refnumKind\":").Append(Quote(information.Kind.ToString()));
            if (information.AdditionalStringToSerialize != null)
            {
                text.Append(",\"refnumInfo\":").Append(Quote(information.AdditionalStringToSerialize));
            }
            if (information.ExecutionReferenceClassId != null)
            {
                text.Append(",\"executionReference\":").Append(Quote(information.ExecutionReferenceClassId.ToString()));
            }
            if (type.Kind == NITypeKind.Refnum && !type.Data.Inner.IsUnset())
            {
                text.Append(",\"element\":");
                Write(text, type.Data.Inner, includeTypedefNames, typeInfo);
            }
            text.Append('}');
            return true;
        }

        private void Write(StringBuilder text, NIType type, bool includeTypedefNames, IJsonSourceBasedTypeInfo typeInfo)
        {
            if (WriteRefnum(text, type, includeTypedefNames, typeInfo))
            {
                return;
            }
            var data = type.Data;
            text.Append("{\"kind\":").Append(Quote(data.Kind.ToString()));
            bool named = data.Kind == NITypeKind.Class || data.Kind == NITypeKind.Refnum || data.Kind == NITypeKind.Function
                || data.Kind == NITypeKind.Parameter || (data.IsTypedef && includeTypedefNames);
            if (named && data.Name != null)
            {
                text.Append(",\"name\":").Append(Quote(data.Name));
            }
            if (data.IsTypedef && includeTypedefNames)
            {
                text.Append(",\"typedef\":true");
            }
            switch (data.Kind)
            {
                case NITypeKind.Cluster:
                    WriteList(text, "fields", data.Children, (t, field) => WriteField(t, field.Data.Name, field.Data.Inner, includeTypedefNames, typeInfo));
                    break;
                case NITypeKind.Class:
                    if (typeInfo != null)
                    {
                        text.Append(",\"runtimeName\":").Append(Quote(typeInfo.GetRuntimeName(type)));
                    }
                    WriteList(text, "fields", data.Children, (t, field) => WriteField(t, field.Data.Name, field.Data.Inner, includeTypedefNames, typeInfo?.GetChildTypeInfo(type)));
                    break;
                case NITypeKind.Array:
                    text.Append(",\"rank\":").Append(data.Rank);
                    if (data.FixedSizes != null)
                    {
                        text.Append(",\"sizes\":[").Append(string.Join(",", data.FixedSizes)).Append(']');
                    }
                    text.Append(",\"element\":");
                    Write(text, data.Inner, includeTypedefNames, typeInfo);
                    break;
                case NITypeKind.Refnum:
                    if (!data.Inner.IsUnset())
                    {
                        text.Append(",\"element\":");
                        Write(text, data.Inner, includeTypedefNames, typeInfo);
                    }
                    break;
                case NITypeKind.Enum:
                    WriteList(text, "names", data.EnumNames ?? new string[0], (t, name) => t.Append(Quote(name)));
                    text.Append(",\"underlying\":");
                    Write(text, data.Inner.IsUnset() ? PFTypes.UInt16 : data.Inner, includeTypedefNames, typeInfo);
                    break;
                case NITypeKind.FixedPoint:
                case NITypeKind.ComplexFixedPoint:
                    text.Append(",\"signed\":").Append(data.Signed ? "true" : "false")
                        .Append(",\"wordLength\":").Append(data.WordLength)
                        .Append(",\"integerWordLength\":").Append(data.IntegerWordLength)
                        .Append(",\"overflow\":").Append(data.OverflowIncluded ? "true" : "false");
                    break;
                case NITypeKind.Function:
                    WriteList(text, "parameters", data.Children, (t, parameter) =>
                    {
                        WriteField(t, parameter.Data.Name, parameter.Data.Inner, includeTypedefNames, typeInfo);
                        t.Length--;
                        t.Append(",\"input\":").Append(Quote(parameter.Data.InputRule.ToString()))
                            .Append(",\"output\":").Append(Quote(parameter.Data.OutputRule.ToString())).Append('}');
                    });
                    break;
            }
            text.Append('}');
        }

        private void WriteField(StringBuilder text, string name, NIType type, bool includeTypedefNames, IJsonSourceBasedTypeInfo typeInfo)
        {
            text.Append("{\"name\":").Append(Quote(name ?? string.Empty)).Append(",\"type\":");
            Write(text, type, includeTypedefNames, typeInfo);
            text.Append('}');
        }

        private static void WriteList<T>(StringBuilder text, string key, IEnumerable<T> items, Action<StringBuilder, T> write)
        {
            text.Append(",\"").Append(key).Append("\":[");
            bool first = true;
            foreach (var item in items)
            {
                if (!first)
                {
                    text.Append(',');
                }
                first = false;
                write(text, item);
            }
            text.Append(']');
        }

        /// <summary>
        /// The NIType of an engine refnum type (its JSON), from the refnum helper that takes it; unset when none
        /// does (this serializer has no helpers; the host's composed one imports them).
        /// </summary>
        protected virtual NIType ReadRefnum(Dictionary<string, object> json) => NIType.Unset;

        private NIType Read(Dictionary<string, object> json)
        {
            var refnum = (string)json["kind"] == "Refnum" ? ReadRefnum(json) : NIType.Unset;
            if (!refnum.IsUnset())
            {
                return refnum;
            }
            var data = new NITypeData
            {
                Kind = (NITypeKind)Enum.Parse(typeof(NITypeKind), (string)json["kind"]),
                Name = json.TryGetValue("name", out var name) ? name as string : null,
                IsTypedef = json.TryGetValue("typedef", out var typedef) && true.Equals(typedef),
                Rank = json.TryGetValue("rank", out var rank) ? Convert.ToInt32(rank) : 0,
                FixedSizes = json.TryGetValue("sizes", out var sizes) ? ((List<object>)sizes).Select(Convert.ToInt32).ToArray() : null,
                Signed = json.TryGetValue("signed", out var signed) && true.Equals(signed),
                WordLength = json.TryGetValue("wordLength", out var wordLength) ? Convert.ToInt32(wordLength) : 0,
                IntegerWordLength = json.TryGetValue("integerWordLength", out var integerWordLength) ? Convert.ToInt32(integerWordLength) : 0,
                OverflowIncluded = json.TryGetValue("overflow", out var overflow) && true.Equals(overflow),
                EnumNames = json.TryGetValue("names", out var enumNames) ? ((List<object>)enumNames).Cast<string>().ToArray() : null,
            };
            if (data.Kind >= NITypeKind.Int8 && data.Kind <= NITypeKind.Int64 || data.Kind == NITypeKind.IntPtr
                || data.Kind == NITypeKind.Single || data.Kind == NITypeKind.Double || data.Kind == NITypeKind.Extended
                || data.Kind == NITypeKind.ComplexSingle || data.Kind == NITypeKind.ComplexDouble || data.Kind == NITypeKind.ComplexExtended)
            {
                data.Signed = true;
            }
            if (json.TryGetValue("element", out var element))
            {
                data.Inner = Read((Dictionary<string, object>)element);
            }
            if (json.TryGetValue("underlying", out var underlying))
            {
                data.Inner = Read((Dictionary<string, object>)underlying);
            }
            if (json.TryGetValue("fields", out var fields))
            {
                data.Children = ((List<object>)fields).Cast<Dictionary<string, object>>()
                    .Select(f => new NIType(new NITypeData { Kind = NITypeKind.Field, Name = (string)f["name"], Inner = Read((Dictionary<string, object>)f["type"]) }))
                    .ToArray();
            }
            if (json.TryGetValue("parameters", out var parameters))
            {
                data.Children = ((List<object>)parameters).Cast<Dictionary<string, object>>()
                    .Select(p => new NIType(new NITypeData
                    {
                        Kind = NITypeKind.Parameter,
                        Name = (string)p["name"],
                        Inner = Read((Dictionary<string, object>)p["type"]),
                        InputRule = (NIParameterPassingRule)Enum.Parse(typeof(NIParameterPassingRule), (string)p["input"]),
                        OutputRule = (NIParameterPassingRule)Enum.Parse(typeof(NIParameterPassingRule), (string)p["output"]),
                    }))
                    .ToArray();
            }
            return new NIType(data);
        }
    }
}
