using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.ActiveX
{
    /// <summary>
    /// Registers type libraries for the tests. Mono keeps the registry in files; the tests point it
    /// at a folder of their own (MONO_REGISTRY_PATH) before anything reads the registry.
    /// </summary>
    internal static class TypeLibraryRegistry
    {
        static TypeLibraryRegistry()
        {
            Folder = Path.Combine(Path.GetTempPath(), "NativeTargetTests-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder);
        }

        public static string Folder { get; }

        /// <summary>Registers a version of a type library (hex "major.minor") under its name; returns the version key.</summary>
        public static RegistryKey Register(Guid library, string version, string name)
        {
            RegistryKey key = Registry.ClassesRoot.CreateSubKey($@"TypeLib\{{{library}}}\{version}");
            if (name != null)
            {
                key.SetValue(null, name);
            }
            return key;
        }

        /// <summary>Gives a version key a language subkey whose platform subkey names <paramref name="path"/>.</summary>
        public static void AddPath(this RegistryKey versionKey, string language, string platform, string path)
        {
            using (var key = versionKey.CreateSubKey(language + @"\" + platform))
            {
                key.SetValue(null, path);
            }
        }
    }

    /// <summary>Tests that register type libraries or change the locale run one at a time.</summary>
    [CollectionDefinition("Type library registry", DisableParallelization = true)]
    public class TypeLibraryRegistryCollection
    {
    }
}
