using System.Linq;
using System.Reflection;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    public class NativeTargetUserMessageProviderTests
    {
        [Fact]
        public void EveryNativeTargetMessage_HasItsText_InTheProvidersCategory()
        {
            using (var host = new CompositionHost(typeof(NativeTargetUserMessageProvider).Assembly))
            {
                var texts = new CompilerErrorTextCatalog(host);
                var messages = typeof(NativeTargetCompilerErrorMessage).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(f => f.FieldType == typeof(MessageDescriptor)).Select(f => (MessageDescriptor)f.GetValue(null)).ToList();

                Assert.Equal(12, messages.Count);
                Assert.All(messages, m => Assert.False(string.IsNullOrWhiteSpace(texts.GetDescription(m)), m.ToString()));
                Assert.Equal("Could not resolve or could not build a dependency: {0}",
                    texts.GetDescription(NativeTargetCompilerErrorMessage.UnresolvableOrBrokenDependency));
                Assert.Equal("Missing type", texts.GetAttributeTitle(NativeTargetCompilerErrorMessage.ResourceDictionaryName, "MissingType"));
            }
        }
    }
}
