using System.Linq;
using System.Reflection;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests
{
    public class NativeTargetUserMessageProviderTests
    {
        [Fact]
        public void TargetCategory_GivesATextForEveryMessageOfTheCompiler_AndTheAttributeTitles()
        {
            using (var host = new PluginHost(typeof(NativeTargetUserMessageProvider).Assembly))
            {
                var texts = new CompilerErrorTextCatalog(host.Composition);
                // Every public static MessageDescriptor field counts as a message, so a new field
                // without a text fails the text check.
                var messages = typeof(NativeTargetCompilerErrorMessage).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(f => f.FieldType == typeof(MessageDescriptor)).Select(f => (MessageDescriptor)f.GetValue(null)).ToList();
                // The count pins the number of messages and must change with the field list.
                Assert.Equal(12, messages.Count);
                Assert.All(messages, m => Assert.False(string.IsNullOrWhiteSpace(texts.GetDescription(m)), m + " has no text"));
                Assert.Equal("Could not resolve or could not build a dependency: {0}",
                    texts.GetDescription(NativeTargetCompilerErrorMessage.UnresolvableOrBrokenDependency));

                // Attribute titles resolve under both the compiler's error category and the
                // resource dictionary name.
                Assert.Equal("Missing type", texts.GetAttributeTitle(NativeTargetCompiler.NativeTargetErrorCategory, "MissingType"));
                Assert.Equal("Missing type", texts.GetAttributeTitle(NativeTargetCompilerErrorMessage.ResourceDictionaryName, "MissingType"));
                // An attribute key is no message: as a description it gives null, as does a known
                // message name under another category.
                Assert.Null(texts.GetDescription(new MessageDescriptor(NativeTargetCompiler.NativeTargetErrorCategory, "MissingType")));
                Assert.Null(texts.GetDescription(new MessageDescriptor("OtherErrors", "UnresolvableOrBrokenDependency")));
            }
        }
    }
}
