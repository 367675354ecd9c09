using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget;

namespace NativeTargetExample
{
    /// <summary>
    /// The ActiveX job: browses the registered type libraries through the plug-in's
    /// <see cref="ActiveXLibraryManager"/> as the host gets it (its MEF export), and makes the refnum
    /// type of a class. The registry is Mono's file registry (MONO_REGISTRY_PATH names its folder);
    /// <c>register</c> writes a type library's keys there as the desktop OS would.
    /// </summary>
    public static class ActiveXCommand
    {
        public const string Usage =
            "  activex register <description file> <name> [<major.minor (hex)> [<GUID>]]\n" +
            "          libraries | classes <library> | class <library> <class> | refnum <library> <class> [<interface>]\n" +
            "          (<library>: a GUID, a GUID@major.minor, or a listed name such as \"Greeter Version 1.0\")";

        /// <summary>
        /// args[0] is the command's own word and is dropped. A list too short for the verb makes
        /// List&lt;T&gt;'s indexer throw ArgumentOutOfRangeException, which is reported as too few
        /// arguments. The exit code is 0 on success and 1 on any reported error.
        /// </summary>
        public static int Run(string[] args)
        {
            try
            {
                return Run(args.Skip(1).ToList());
            }
            catch (ArgumentOutOfRangeException)
            {
                Console.Error.WriteLine("error: too few arguments; usage:\n" + Usage);
                return 1;
            }
            catch (Exception e) when (e is ActiveXTypeLibraryLoadException || e is ArgumentException || e is FormatException
                || e is InvalidDataException || e is IOException || e is KeyNotFoundException)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
        }

        private static int Run(List<string> args)
        {
            // Register needs no host and no manager, because it only writes registry keys.
            if (args[0] == "register")
            {
                // The version defaults to "1.0" and the GUID to a fresh one. The fresh GUID is
                // printed, so the library can be named by it later. The version string becomes a
                // key name exactly as typed.
                return Register(args[1], args[2], args.Count > 3 ? args[3] : "1.0", args.Count > 4 ? Guid.Parse(args[4]) : Guid.NewGuid());
            }
            // The manager is taken from the host, so the listings show the libraries as the
            // plug-in sees them.
            using (var host = new CompositionHost(typeof(ActiveXLibraryManager).Assembly))
            {
                var manager = host.GetActiveXLibraryManager();
                switch (args[0])
                {
                    case "libraries":
                        foreach (var library in manager.Libraries)
                        {
                            // A library with no file prints "(no file)"; the ones FindLibrary
                            // makes up for an unlisted GUID@version have none.
                            Console.WriteLine($"{library.Name}  {{{library.TypeLibraryGuid}}} {library.MajorVersion}.{library.MinorVersion}  {library.Path ?? "(no file)"}");
                        }
                        return 0;
                    case "classes":
                        foreach (var activeXClass in FindLibrary(manager, args[1]).ListClasses())
                        {
                            // An interface is printed with its interface GUID. A class is printed
                            // with its coclass GUID and the names of the interfaces it implements.
                            Console.WriteLine(activeXClass.IsActiveXInterface
                                ? $"interface {activeXClass.Name}  {{{activeXClass.InterfaceGuid}}}"
                                : $"class {activeXClass.Name}  {{{activeXClass.CoClassGuid}}}  implements {string.Join(", ", activeXClass.Interfaces.Select(i => i.Name))}");
                        }
                        return 0;
                    case "class":
                        ShowClass(manager, FindClass(FindLibrary(manager, args[1]), args[2]));
                        return 0;
                    case "refnum":
                        var found = FindClass(FindLibrary(manager, args[1]), args[2]);
                        // With no interface argument, null goes to ExposedInterface. The refnum
                        // type is built from the class and the interface GUID that call returns.
                        NIType type = found.CreateActiveXType(RefnumTypes.ExposedInterface(found, args.Count > 3 ? args[3] : null));
                        Console.WriteLine($"refnum {type}: ActiveX refnum {type.IsActiveXRefnum()}");
                        Console.WriteLine($"  library {type.GetTypeLibraryName()} {{{type.GetTypeLibraryGuid()}}} {type.GetTypeLibraryMajorVersion()}.{type.GetTypeLibraryMinorVersion()}");
                        Console.WriteLine($"  class {{{type.GetCoClassGuid()}}} interface {{{type.GetInterfaceGuid()}}} first interface {type.GetNameOfFirstInterface()}");
                        // Round trip: the refnum type just made is looked up again to show that it
                        // maps back to a class. "nothing" means the manager found none.
                        var back = manager.FindActiveXClassForNIType(type);
                        Console.WriteLine($"  found back: {(back == null ? "nothing" : (back.IsActiveXInterface ? "interface " : "class ") + back.Name + " of " + back.Library.Name)}");
                        return 0;
                }
            }
            // Reached only for a verb that no case handles; the host is already disposed by then.
            Console.Error.WriteLine("error: unknown verb " + args[0] + "; usage:\n" + Usage);
            return 1;
        }

        /// <summary>
        /// Writes TypeLib\{GUID}\&lt;version&gt; with the name as its default value, and 0\win32
        /// under it holding the description file. 0 is the locale-neutral subkey of the COM type
        /// library layout. The full path keeps the lookup independent of the current folder. A
        /// missing file throws FileNotFoundException, which is an IOException and is reported by
        /// Run.
        /// </summary>
        private static int Register(string descriptionFile, string name, string version, Guid library)
        {
            string path = Path.GetFullPath(descriptionFile);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("no description file " + path);
            }
            // CreateSubKey also opens keys that exist, so registering the same GUID and version
            // again overwrites the name and the path.
            using (var key = Registry.ClassesRoot.CreateSubKey($@"TypeLib\{{{library}}}\{version}"))
            using (var platform = key.CreateSubKey(@"0\win32"))
            {
                key.SetValue(null, name);
                platform.SetValue(null, path);
            }
            Console.WriteLine($"registered {name} {{{library}}} {version}: {path}");
            return 0;
        }

        private static ActiveXLibrary FindLibrary(ActiveXLibraryManager manager, string text)
        {
            string[] parts = text.Split('@');
            ActiveXLibrary library;
            if (Guid.TryParse(parts[0], out Guid guid))
            {
                string[] version = parts.Length > 1 ? parts[1].Split('.') : null;
                if (version == null)
                {
                    library = manager.FindLibrary(guid);
                }
                else
                {
                    // A library the host knows by GUID and version (from a saved refnum, say) is
                    // loaded as it is, listed or not; one that is not there fails to load.
                    int major = int.Parse(version[0], CultureInfo.InvariantCulture), minor = int.Parse(version[1], CultureInfo.InvariantCulture);
                    // The made-up library has no path, and the text given is its name.
                    library = manager.FindLibrary(guid, major, minor) ?? new ActiveXLibrary(text, null, major, minor, guid, manager);
                }
            }
            else
            {
                library = manager.FindLibraryFromName(text);
            }
            return library ?? throw new KeyNotFoundException("no registered type library " + text);
        }

        /// <summary>
        /// The first class or interface whose name matches exactly; the comparison is
        /// case-sensitive.
        /// </summary>
        private static ActiveXClass FindClass(ActiveXLibrary library, string name) =>
            library.ListClasses().FirstOrDefault(c => c.Name == name) ?? throw new KeyNotFoundException($"no class or interface {name} in {library.Name}");

        private static void ShowClass(ActiveXLibraryManager manager, ActiveXClass activeXClass)
        {
            // The type and the methods are both built for the class's InterfaceGuid, so methods,
            // properties and events describe the same interface.
            NIType type = activeXClass.CreateActiveXType(activeXClass.InterfaceGuid);
            Console.WriteLine($"{(activeXClass.IsActiveXInterface ? "interface" : "class")} {activeXClass.Name}");
            foreach (var method in activeXClass.CreateMethods(activeXClass.InterfaceGuid))
            {
                var returnType = method.GetReturnType();
                Console.WriteLine($"  method {method.GetName()}({string.Join(", ", method.GetParameters().Select(Describe))}) returns {TypeName(returnType)}");
                if (ActiveXNITypeHelper.HasEnumTypeAttribute(returnType))
                {
                    ShowEnum(manager.GetEnumInformationForParameter(returnType, method), "return value");
                }
                foreach (var parameter in method.GetParameters().Where(ActiveXNITypeHelper.HasEnumTypeAttribute))
                {
                    ShowEnum(manager.GetEnumInformationForParameter(parameter, method), parameter.GetName());
                }
            }
            // The properties come from the refnum type's fields; each one carries its access
            // policy as an attribute.
            foreach (var property in type.GetFields())
            {
                var access = property.GetAttributeValue(NIFieldBuilder.AccessPolicyAttributeName).Value;
                Console.WriteLine($"  property {property.GetName()}: {TypeName(property.GetDataType())} ({access})");
                if (ActiveXNITypeHelper.HasEnumTypeAttribute(property))
                {
                    ShowEnum(manager.GetEnumInformationForProperty(property, type), property.GetName());
                }
            }
            foreach (var activeXEvent in type.GetEvents())
            {
                Console.WriteLine($"  event {activeXEvent.GetName()} code {RefnumAttributes.GetRefnumEventCode(activeXEvent)}({string.Join(", ", activeXEvent.GetParameters().Select(Describe))})");
            }
        }

        /// <summary>
        /// Zip pairs each display name with its value and stops at the shorter list. Values use the
        /// invariant culture, so the output does not depend on the machine's culture.
        /// </summary>
        private static void ShowEnum(ActiveXEnumTypeInformation information, string of)
        {
            Console.WriteLine($"    enum of {of} ({information.UnderlyingTypeOfEnum}): " +
                string.Join(", ", information.DisplayValues.Zip(information.Values, (name, value) => $"{name}={Convert.ToString(value, CultureInfo.InvariantCulture)}")));
        }

        /// <summary>
        /// A parameter that allows both input and output is "inout". One that allows only input is
        /// "in"; any other is "out".
        /// </summary>
        private static string Describe(NIType parameter)
        {
            var input = parameter.GetInputParameterPassingRule();
            var output = parameter.GetOutputParameterPassingRule();
            string direction = input != NIParameterPassingRule.NotAllowed && output != NIParameterPassingRule.NotAllowed ? "inout"
                : input != NIParameterPassingRule.NotAllowed ? "in" : "out";
            bool required = input == NIParameterPassingRule.Required || output == NIParameterPassingRule.Recommended;
            return $"{direction} {TypeName(parameter.GetDataType())} {parameter.GetName()}{(required ? string.Empty : " (optional)")}";
        }

        /// <summary>
        /// Refnums and classes print as their name plus " refnum"; every other type prints its
        /// attributed type.
        /// </summary>
        private static string TypeName(NIType type) =>
            type.IsActiveXRefnum() || type.IsClass() ? type.GetName() + " refnum" : type.GetAttributedType().ToString();
    }
}
