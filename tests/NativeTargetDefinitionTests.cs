using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests
{
    public class NativeTargetDefinitionTests
    {
        private const string NamespaceName = "http://www.ni.com/LabVIEW.NativeBackEndCompiler";

        [Fact]
        public void Schema_ReadsFilesFrom450d0UpToItsCurrentVersion()
        {
            using (var host = new CompositionHost(typeof(NativeTargetDefinition).Assembly))
            {
                // Exactly one schema export must carry this namespace name; Single throws
                // otherwise.
                NamespaceSchema schema = host.GetExports<NamespaceSchema>()
                    .Single(e => (string)e.Metadata["NamespaceName"] == NamespaceName).Value;
                Assert.Equal(NamespaceName, schema.NamespaceName);
                Assert.Equal("4.5.0f0", schema.Version.ToString());
                Assert.Equal("Native Desktop Target", schema.FeatureSetName);

                // The readable range runs from 4.5.0d0 through the current 4.5.0f0, with 4.5.0b3
                // in between; 4.4.9f2 before it and 4.5.0f1 or 4.6.0d0 after it are refused.
                Assert.True(schema.CanRead("4.5.0d0".Parse()));
                Assert.True(schema.CanRead("4.5.0b3".Parse()));
                Assert.True(schema.CanRead("4.5.0f0".Parse()));
                Assert.False(schema.CanRead("4.4.9f2".Parse()));
                Assert.False(schema.CanRead("4.5.0f1".Parse()));
                Assert.False(schema.CanRead("4.6.0d0".Parse()));
            }
        }
    }
}
