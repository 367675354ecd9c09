using System;
using System.Collections.Generic;
using NationalInstruments.NativeTarget.Compiler;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests
{
    public class IniSectionTests
    {
        [Fact]
        public void Settings_AreACopy_AndEmptyValuesAreRejected()
        {
            var settings = new Dictionary<string, string> { { "key", "value" } };
            var section = new IniSection("Section", settings);
            // Changing the source dictionary after construction must not reach the section's
            // settings.
            settings["key"] = "changed";
            Assert.Equal("value", section.Settings["key"]);

            // An empty value or an empty section name throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new IniSection("Section", new Dictionary<string, string> { { "key", "" } }));
            Assert.Throws<ArgumentException>(() => new IniSection("", settings));
        }
    }
}
