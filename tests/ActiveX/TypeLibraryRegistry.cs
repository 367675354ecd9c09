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
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder);
            // Folders of earlier runs (an hour old) go.
            foreach (var stale in new DirectoryInfo(Path.GetTempPath()).GetDirectories("NativeTargetTests-registry-*"))
            {
                if (stale.CreationTimeUtc < DateTime.UtcNow.AddHours(-1))
                {
                    stale.Delete(true);
                }
            }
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

        /// <summary>Registers a type library whose description file (written to the registry folder) holds <paramref name="description"/>.</summary>
        public static Guid RegisterDescription(string name, string version, string description, Guid? library = null)
        {
            Guid guid = library ?? Guid.NewGuid();
            string path = Path.Combine(Folder, guid + "-" + version + ".tlb.txt");
            File.WriteAllText(path, description);
            using (var key = Register(guid, version, name))
            {
                key.AddPath("0", "win32", path);
            }
            return guid;
        }

        /// <summary>A small library: an enum, two interfaces with properties, methods and an event, and a class.</summary>
        public const string GreeterDescription = @"
# the greeter library
enum Mood Int32 Calm=0 Glad=1 Cross=5
interface IGreeter {6f0e52a2-8f0b-4b1e-9d3c-000000000001}
property Name String readwrite -- whom to greet
property Mood Mood read
property Friend Greeter write
method Greet String in:String:who inout:Int32:times:optional out:Mood:mood -- says hello
method Rest Void
event Greeted 7 filter in:String:who
interface IPolite {6f0e52a2-8f0b-4b1e-9d3c-000000000002}
method Bow Mood in:Double:depth
class Greeter {6f0e52a2-8f0b-4b1e-9d3c-0000000000c1} IGreeter IPolite
";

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
