using System;
using System.Linq;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.ActiveX
{
    [Collection("Type library registry")]
    public class InstalledLibraryInformationTests
    {
        /// <summary>
        /// The registry is shared within the collection, so results are filtered by the test's own
        /// guid.
        /// </summary>
        private static TypeLibraryInformation[] Listed(Guid library) =>
            new InstalledLibraryInformation().ListOfInstalledTypeLibraries.Where(l => l.TypeLibraryGuid == library).ToArray();

        [Fact]
        public void VersionKeys_AreHexAndNamed_AndKeysWithoutNameAreSkipped()
        {
            var library = Guid.NewGuid();
            // Both version parts are hex. "1.a" gives 1.10 and "10.0" gives major 16.
            TypeLibraryRegistry.Register(library, "1.a", "Hex Library").AddPath("0", "win32", "/libs/hex-1.a.tlb");
            TypeLibraryRegistry.Register(library, "10.0", "Hex Library").AddPath("0", "win32", "/libs/hex-10.0.tlb");
            // A version key without a name is left out of the list entirely.
            TypeLibraryRegistry.Register(library, "2.0", null).AddPath("0", "win32", "/libs/unnamed.tlb");

            var listed = Listed(library);
            // Sorted by name, which ends with the version text.
            Assert.Equal(new[] { "Hex Library Version 1.a", "Hex Library Version 10.0" }, listed.Select(l => l.LibraryName));
            Assert.Equal(new[] { 1, 16 }, listed.Select(l => l.MajorVersion));
            Assert.Equal(new[] { 10, 0 }, listed.Select(l => l.MinorVersion));
            Assert.Equal("/libs/hex-1.a.tlb", listed[0].FilePath);
        }

        [Fact]
        public void LanguageSubkey_SystemLocaleFirst_ThenPrimary_Neutral_English_AnyOther()
        {
            // Environment variables are process-wide, so the old LC_ALL is kept and put back in
            // finally.
            string locale = Environment.GetEnvironmentVariable("LC_ALL");
            try
            {
                // German, LCID 0x407 = 1031, primary language 7.
                Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
                var library = Guid.NewGuid();
                // Each version below removes the best remaining choice. A has the full LCID, B the
                // primary language, C neutral, D only English, E and G only another language.
                var all = TypeLibraryRegistry.Register(library, "1.0", "Languages A");
                all.AddPath("9", "win32", "/english.tlb");
                all.AddPath("0", "win32", "/neutral.tlb");
                all.AddPath("7", "win32", "/german.tlb");
                all.AddPath("1031", "win32", "/german-germany.tlb");
                var primary = TypeLibraryRegistry.Register(library, "1.1", "Languages B");
                primary.AddPath("9", "win32", "/english.tlb");
                primary.AddPath("0", "win32", "/neutral.tlb");
                primary.AddPath("7", "win32", "/german.tlb");
                var neutral = TypeLibraryRegistry.Register(library, "1.2", "Languages C");
                neutral.AddPath("9", "win32", "/english.tlb");
                neutral.AddPath("0", "win32", "/neutral.tlb");
                TypeLibraryRegistry.Register(library, "1.3", "Languages D").AddPath("9", "win32", "/english.tlb");
                var other = TypeLibraryRegistry.Register(library, "1.4", "Languages E");
                // A FLAGS subkey sits beside the language subkeys and must not be taken for one.
                other.CreateSubKey("FLAGS").SetValue(null, "0");
                other.AddPath("12", "win32", "/french.tlb");
                // The first platform found of win64, win32, win16.
                var platforms = TypeLibraryRegistry.Register(library, "1.5", "Languages F");
                // Registered win32 first, yet win64 is chosen.
                platforms.AddPath("0", "win32", "/32.tlb");
                platforms.AddPath("0", "win64", "/64.tlb");
                TypeLibraryRegistry.Register(library, "1.6", "Languages G").AddPath("12", "win32", "/french.tlb");

                Assert.Equal(new[] { "/german-germany.tlb", "/german.tlb", "/neutral.tlb", "/english.tlb", "/french.tlb", "/64.tlb", "/french.tlb" },
                    Listed(library).Select(l => l.FilePath));

                // With English as the system language, English is not tried a second time, but
                // another language still is.
                Environment.SetEnvironmentVariable("LC_ALL", "en_US.UTF-8");
                Assert.Equal("/french.tlb", Listed(library).Single(l => l.LibraryName == "Languages G Version 1.6").FilePath);
            }
            finally
            {
                // A null saved value removes the variable again.
                Environment.SetEnvironmentVariable("LC_ALL", locale);
            }
        }
    }
}
