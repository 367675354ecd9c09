using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests
{
    public class AutomaticErrorHandlingTests
    {
        [Fact]
        public void ProjectSetting_ThenPreference_ThenHostDefault_Decide()
        {
            using (var host = new CompositionHost(typeof(AutomaticErrorHandlingUserSetting).Assembly))
            {
                var parser = new XmlElementParser(host, typeof(AutomaticErrorHandlingUserSetting).Assembly);
                // The setting element lives in the PlatformFramework namespace, and its attribute
                // text is what the parser checks.
                XElement Setting(string value) => new XElement(XName.Get("AutomaticErrorHandlingUserSetting", Namespaces.PlatformFramework),
                    new XAttribute("AutomaticErrorHandlingEnabled", value));

                var project = new Project(host);
                // With no setting and the default untouched, handling is on.
                Assert.True(project.IsAutomaticErrorHandlingEnabled());
                // The default is static, so it is set back to true in finally, or later tests
                // would see it off.
                AutomaticErrorHandlingExtensions.SetAutomaticErrorHandlingIsEnabledbyDefault(false);
                try
                {
                    Assert.False(project.IsAutomaticErrorHandlingEnabled());
                    // A project setting overrides the host default, and a later Disable overrides
                    // it again.
                    project.SetUserSetting((UserSetting)parser.Parse(Setting("true")));
                    Assert.True(project.IsAutomaticErrorHandlingEnabled());
                    project.DisableAutomaticErrorHandling();
                    Assert.False(project.IsAutomaticErrorHandlingEnabled());

                    var other = new Project(host);
                    other.EnableAutomaticErrorHandling();
                    Assert.True(other.IsAutomaticErrorHandlingEnabled());
                    // Enable stores a user setting under ElementName rather than only changing a
                    // flag.
                    Assert.NotNull(other.GetUserSetting(AutomaticErrorHandlingUserSetting.ElementName));

                    // Only boolean text parses, so "maybe" gives an XmlParserException.
                    Assert.Throws<XmlParserException>(() => parser.Parse(Setting("maybe")));
                }
                finally
                {
                    AutomaticErrorHandlingExtensions.SetAutomaticErrorHandlingIsEnabledbyDefault(true);
                }
            }
        }
    }
}
