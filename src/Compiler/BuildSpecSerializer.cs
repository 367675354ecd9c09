using System;
using System.Text;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using NationalInstruments.MocCommon.Components;
using NationalInstruments.Persistence;
using NationalInstruments.Shell;
using NationalInstruments.NativeTarget.Runtime;

using static System.Environment;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Serializes a <c>BuildSpec</c> to a JSON document.
    /// </summary>
    /// <remarks>
    /// The json schema of a serialized <c>BuildSpec</c> is shown below.
    /// <code>
    ///    { 
    ///      "i" : "GCompileSystemDefinitionFile",
    ///      "n" : [ "GComponentIdentifier.MainVI" ],
    ///      "c" :
    ///      { 
    ///        "q" : [ "GComponentIdentifier.MainVI" ],
    ///        "m" : {1e6b1bff-bc66-4294-a3c0-fc174b25b95a},
    ///        "s" : "nd000c4f52b33",
    ///        "e" : ""
    ///      },
    ///      "s" :
    ///      [
    ///         { "k" : "KeyOne", "v" : "ValueOne" },
    ///         { "k" : "KeyTwo", "v" : "ValueTwo" }
    ///      ]
    ///    }
    ///    
    /// </code>
    /// </remarks>
    public sealed class BuildSpecSerializer
    {
        /// <summary>
        /// Used only during a Serialize call and reset afterwards, so one instance must not
        /// serialize concurrently.
        /// </summary>
        private StringBuilder _stringBuilder;

        /// <summary>
        /// Serializes the <c>BuildSpec</c> into a JSON document.
        /// </summary>
        /// <param name="buildSpec">The <c>BuildSpec</c> to serialize.</param>
        /// <returns>A JSON document of the <c>BuildSpec</c>.</returns>
        public string Serialize(BuildSpec buildSpec)
        {
            // A new builder is created on each call, so nothing from a previous call carries over.
            _stringBuilder = new StringBuilder();
            // Add the '{' to indicate the start of the outer object.
            _stringBuilder.Append("{");

            // Add the target identifier.
            _stringBuilder.Append("\"i\":");
            AppendQuotedString(buildSpec.ComponentTypeIdentifier);
            _stringBuilder.Append(",");

            // Add the build specification name.
            _stringBuilder.Append("\"n\":");
            SerializeQualifiedName(buildSpec.BuildSpecSourceName);
            _stringBuilder.Append(",");

            // Add the output name.
            _stringBuilder.Append("\"c\":");
            SerializeExtendedQualifiedName(buildSpec.OutputName);
            _stringBuilder.Append(",");

            // Add the Compiler Symbols
            _stringBuilder.Append("\"s\":[");
            var first = true;
            // A leading comma is added for every pair except the first, so the array never has a
            // trailing comma.
            foreach (var kvp in buildSpec.CompilerSymbols)
            {
                if (!first)
                {
                    _stringBuilder.Append(",");
                }

                _stringBuilder.Append("{");
                _stringBuilder.Append("\"k\":");
                AppendQuotedString(kvp.Name);
                _stringBuilder.Append(",\"v\":");
                AppendQuotedString(kvp.Value);
                _stringBuilder.Append("}");
                first = false;
            }
            _stringBuilder.Append("]");

            // Add the '}' to indicate the end of the outer object.
            _stringBuilder.Append("}");
            var serializedString = _stringBuilder.ToString();
            // Cleared so the builder memory is not kept between calls.
            _stringBuilder = null;
            return serializedString;
        }

        private void SerializeExtendedQualifiedName(ExtendedQualifiedName qualifiedName)
        {
            // Add the '{' to indicate the start of the object.
            _stringBuilder.Append("{");

            // Add the qualified name.
            _stringBuilder.Append("\"q\":");
            SerializeQualifiedName(qualifiedName.Name);
            _stringBuilder.Append(",");

            // Add the source model id.
            _stringBuilder.Append("\"m\":");
            // Appended without quotes or escaping, so the written value is the ToString form of
            // SourceModelId, as the schema example shows.
            _stringBuilder.Append(qualifiedName.SourceModelId);
            _stringBuilder.Append(",");

            // Add the subPart id.
            _stringBuilder.Append("\"s\":");
            AppendQuotedString(qualifiedName.SubpartId);
            _stringBuilder.Append(",");

            // Add the extra info.
            _stringBuilder.Append("\"e\":");
            // Null strings turn into "" through QuoteAndEscape, so the fields are always present.
            AppendQuotedString(qualifiedName.ExtraInfo);

            // Add the '}' to indicate the end of the object.
            _stringBuilder.Append("}");
        }

        private void SerializeQualifiedName(QualifiedName qualifiedName)
        {
            // Add the '[' to indicate the start of the array.
            _stringBuilder.Append("[");

            var first = true;
            // An empty qualified name produces [].
            foreach (var identifier in qualifiedName.Identifiers)
            {
                if (!first)
                {
                    // Add the ',' to delimit the items.
                    _stringBuilder.Append(",");                    
                }

                AppendQuotedString(identifier);   
                first = false;                
            }

            // Add the ']' to indicate the end of the array.
            _stringBuilder.Append("]");
        }

        /// <summary>
        /// Appends the quoted and escaped version of a string.
        /// </summary>
        private void AppendQuotedString(string theString)
        {
            _stringBuilder.Append(QuoteAndEscape(theString));
        }

        private string QuoteAndEscape(string input)
        {
            // A null string is written as an empty JSON string, not as null.
            if (input == null)
                input = string.Empty;

            return JsonSerializationHelper.EscapeStringLiteral(input, true);
        }
    }
}
