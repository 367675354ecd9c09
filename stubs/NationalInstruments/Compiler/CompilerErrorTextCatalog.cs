// Stand-in for the host framework's lookup of compiler message texts (NationalInstruments.Compiler): finds the
// IProvideCompilerErrorText export whose "ResourceDictionary" metadata names a message's category and reads the
// message's text or an attribute's title from its resources.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Compiler
{
    /// <summary>The message texts of the composed message providers, by category.</summary>
    public sealed class CompilerErrorTextCatalog
    {
        private readonly ICompositionHost _host;

        public CompilerErrorTextCatalog(ICompositionHost host)
        {
            _host = host;
        }

        /// <summary>The text of the message, or null when no provider serves its category or the key is not there.</summary>
        public string GetDescription(MessageDescriptor message) =>
            ProviderOf(message.ResourceDictionaryName)?.Descriptions.GetString(message.MessageKey);

        /// <summary>The title of a message attribute of the category, or null when there is none.</summary>
        public string GetAttributeTitle(string category, string attributeKey) =>
            ProviderOf(category)?.AttributeTitles.GetString(attributeKey);

        private IProvideCompilerErrorText ProviderOf(string category) =>
            _host.GetExports<IProvideCompilerErrorText>()
                .FirstOrDefault(e => e.Metadata.TryGetValue("ResourceDictionary", out object c) && (string)c == category)?.Value;
    }
}
