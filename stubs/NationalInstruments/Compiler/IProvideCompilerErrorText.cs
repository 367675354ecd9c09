// Stand-in for the host framework's source of compiler message texts (NationalInstruments.Compiler.IProvideCompilerErrorText):
// exported with the "ResourceDictionary" metadata naming the message category it serves.
using System;
using System.Resources;

namespace NationalInstruments.Compiler
{
    public interface IProvideCompilerErrorText
    {
        /// <summary>The message texts, by message key.</summary>
        ResourceManager Descriptions { get; }

        /// <summary>The titles of message attributes, by attribute key.</summary>
        ResourceManager AttributeTitles { get; }

        /// <summary>Turns an attribute value into its text; null when values are shown as they are.</summary>
        Func<string, object, string> AttributeValuesTranslator { get; }
    }
}
