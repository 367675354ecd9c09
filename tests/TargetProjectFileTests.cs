using System;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests
{
    public class TargetProjectFileTests
    {
        /// <summary>
        /// Builds a minimal project file; the tests vary only the target element's namespace and
        /// the compiler namespace's version.
        /// </summary>
        private static XDocument ProjectFile(string targetNamespace, string version) => XDocument.Parse(
            "<Project xmlns='urn:host-framework:project'>" +
            $"<NamespaceVersion Name='http://www.ni.com/LabVIEW.NativeBackEndCompiler' Version='{version}'/>" +
            "<AutomaticErrorHandlingUserSetting AutomaticErrorHandlingEnabled='false'/>" +
            $"<InProcessNativeDesktopTarget xmlns='{targetNamespace}'/></Project>");

        [Fact]
        public void ProjectFile_GivesTheComposedTargetWithItsSymbols_AndTheProjectsSetting()
        {
            var plugin = typeof(NativeTargetDefinition).Assembly;
            using (var plugHost = new PluginHost(plugin))
            {
                CompositionHost host = plugHost.Composition;
                Project project = plugHost.Project;
                var reader = new ProjectFileReader(host, plugin);
                // A beta version string must parse and be kept as read.
                reader.Read(ProjectFile(NativeTargetDefinitionNamespaceSchema.ParsableNamespaceName, "4.5.0b3"), project);

                var target = Assert.IsType<NativeTargetDefinition>(project.Definitions.Single());
                // The definition made from the file is bound to the plug-in's composition.
                Assert.Same(host, target.Host);
                Assert.Equal("4.5.0b3", reader.FileVersions[NativeTargetDefinitionNamespaceSchema.ParsableNamespaceName].ToString());
                // The project-level element in the same file turns automatic error handling off.
                Assert.False(project.IsAutomaticErrorHandlingEnabled());

                Assert.Equal(XName.Get("InProcessNativeDesktopTarget", NativeTargetDefinitionNamespaceSchema.ParsableNamespaceName), target.XmlElementName);

                // The target's definition factory binds the keyword of the host's target envoy, and the short keyword too.
                var factories = new DefinitionFactoryCatalog(host, plugin);
                // The first keyword listed for the element name is the envoy's keyword.
                Assert.Equal(plugHost.TargetEnvoy.Keyword, factories.KeywordsOf(target.XmlElementName.LocalName).First());
                // A definition made from that keyword is bound to the same composition as one read
                // from a file.
                Assert.Same(host, Assert.IsType<NativeTargetDefinition>(factories.CreateDefinition(plugHost.TargetEnvoy.Keyword)).Host);
                Assert.IsType<NativeTargetDefinition>(factories.CreateDefinition("Native"));
                // The CPU and bitness symbols follow the test process, so the expected values are
                // built from it.
                string bitness = Environment.Is64BitProcess ? "64" : "32";
                Assert.Equal(
                    new[] { "CPU=" + (bitness == "64" ? "x64" : "x86"), "OS=Win", "TARGET_BITNESS=" + bitness, "TARGET_TYPE=Windows" },
                    plugHost.TargetEnvoy.QueryService<ISymbolTableProvider>().Single().SymbolTableForChildren.Select(s => s.Name + "=" + s.Value));

                // A target element in another namespace, or a file newer than the schema, is refused.
                Assert.Throws<XmlParserException>(() => reader.Read(ProjectFile("urn:other", "4.5.0b3"), new Project(host)));
                // Only the version differs from the accepted file, so this refusal comes from the
                // version check.
                Assert.Throws<XmlParserException>(() => reader.Read(ProjectFile(NativeTargetDefinitionNamespaceSchema.ParsableNamespaceName, "4.5.1d0"), new Project(host)));
            }
        }
    }
}
