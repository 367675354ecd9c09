// Stand-in for the runtime engine: an ActiveX (automation) type library, read from a plain description file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// A type library as the engine reads it from its description file: one declaration per line,
    /// '#' starts a comment, "-- text" ends a member line with its help text.
    /// <code>
    /// library NAME                               (optional: the library's own name)
    /// enum NAME Int32|UInt32|Single|Double MEMBER=VALUE ...
    /// interface NAME {IID}
    /// property NAME TYPE [read|write|readwrite]  (members belong to the interface above them)
    /// method NAME RETURNTYPE PARAMETER ...        (RETURNTYPE Void for none)
    /// event NAME CODE [filter] PARAMETER ...
    /// class NAME {CLSID} INTERFACE ...            (the first interface is the default one)
    /// </code>
    /// A PARAMETER is in|out|inout:TYPE:NAME, with ":optional" after it when it need not be given.
    /// A TYPE is an engine kind (Boolean, Int8 ... UInt64, Single, Double, String, Path, Timestamp,
    /// Variant, Void), an enum of the file, or an interface or class of the file (a refnum to it).
    /// </summary>
    public sealed class AutomationTypeLibrary
    {
        public AutomationTypeLibrary(Guid guid, int majorVersion, int minorVersion, string name)
        {
            Guid = guid;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            Name = name;
        }

        public Guid Guid { get; }
        public int MajorVersion { get; }
        public int MinorVersion { get; }
        public string Name { get; private set; }
        public List<Enumeration> Enums { get; } = new List<Enumeration>();
        public List<Interface> Interfaces { get; } = new List<Interface>();
        public List<CoClass> Classes { get; } = new List<CoClass>();

        /// <summary>Reads a description file; <paramref name="name"/> is the library's name unless the file gives one.</summary>
        public static AutomationTypeLibrary Read(string path, Guid guid, int majorVersion, int minorVersion, string name)
        {
            var library = new AutomationTypeLibrary(guid, majorVersion, minorVersion, name);
            Interface current = null;
            int lineNumber = 0;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                lineNumber++;
                string line = rawLine;
                int comment = line.IndexOf('#');
                line = comment >= 0 ? line.Substring(0, comment) : line;
                string help = null;
                int helpStart = line.IndexOf("--", StringComparison.Ordinal);
                if (helpStart >= 0)
                {
                    help = line.Substring(helpStart + 2).Trim();
                    line = line.Substring(0, helpStart);
                }
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                try
                {
                    switch (words[0])
                    {
                        case "library":
                            library.Name = string.Join(" ", words.Skip(1));
                            break;
                        case "enum":
                            library.Enums.Add(new Enumeration(words[1], words[2], words.Skip(3).Select(m => m.Split('='))
                                .Select(m => new KeyValuePair<string, double>(m[0], double.Parse(m[1], CultureInfo.InvariantCulture))).ToList()));
                            break;
                        case "interface":
                            current = new Interface(words[1], Guid.Parse(words[2]));
                            library.Interfaces.Add(current);
                            break;
                        case "property":
                            current.Properties.Add(new Member(words[1], help, words[2], words.Length > 3 ? words[3] : "readwrite", new List<Parameter>()));
                            break;
                        case "method":
                            current.Methods.Add(new Member(words[1], help, words[2], null, words.Skip(3).Select(Parameter.Parse).ToList()));
                            break;
                        case "event":
                            bool filter = words.Length > 3 && words[3] == "filter";
                            current.Events.Add(new Member(words[1], help, "Void", null, words.Skip(filter ? 4 : 3).Select(Parameter.Parse).ToList())
                            {
                                EventCode = int.Parse(words[2], CultureInfo.InvariantCulture),
                                IsFilter = filter,
                            });
                            break;
                        case "class":
                            library.Classes.Add(new CoClass(words[1], Guid.Parse(words[2]), words.Skip(3).ToList()));
                            break;
                        default:
                            throw new FormatException("unknown declaration " + words[0]);
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException)
                {
                    throw new InvalidDataException($"{path}({lineNumber}): {e.Message}", e);
                }
            }
            return library;
        }

        public Interface FindInterface(Guid guid) => Interfaces.FirstOrDefault(i => i.Guid == guid);

        public Interface FindInterface(string name) => Interfaces.FirstOrDefault(i => i.Name == name);

        public CoClass FindClass(Guid guid) => Classes.FirstOrDefault(c => c.Guid == guid);

        public Enumeration FindEnum(string name) => Enums.FirstOrDefault(e => e.Name == name);

        /// <summary>An enumeration: the engine kind of its values and its members in order.</summary>
        public sealed class Enumeration
        {
            public Enumeration(string name, string valueKind, List<KeyValuePair<string, double>> members)
            {
                Name = name;
                ValueKind = valueKind;
                Members = members;
            }

            public string Name { get; }
            public string ValueKind { get; }
            public List<KeyValuePair<string, double>> Members { get; }
        }

        /// <summary>An interface and its members.</summary>
        public sealed class Interface
        {
            public Interface(string name, Guid guid)
            {
                Name = name;
                Guid = guid;
            }

            public string Name { get; }
            public Guid Guid { get; }
            public List<Member> Properties { get; } = new List<Member>();
            public List<Member> Methods { get; } = new List<Member>();
            public List<Member> Events { get; } = new List<Member>();
        }

        /// <summary>A class (coclass) and the names of the interfaces it implements, its default one first.</summary>
        public sealed class CoClass
        {
            public CoClass(string name, Guid guid, List<string> interfaces)
            {
                Name = name;
                Guid = guid;
                Interfaces = interfaces;
            }

            public string Name { get; }
            public Guid Guid { get; }
            public List<string> Interfaces { get; }
        }

        /// <summary>A property (its type and access), a method (its return type and parameters) or an event.</summary>
        public sealed class Member
        {
            public Member(string name, string help, string type, string access, List<Parameter> parameters)
            {
                Name = name;
                Help = help;
                Type = type;
                Access = access;
                Parameters = parameters;
            }

            public string Name { get; }
            public string Help { get; }
            public string Type { get; }
            public string Access { get; }
            public List<Parameter> Parameters { get; }
            public int EventCode { get; set; }
            public bool IsFilter { get; set; }
        }

        /// <summary>A parameter: direction (in, out, inout), type, name and whether it must be given.</summary>
        public sealed class Parameter
        {
            public Parameter(string direction, string type, string name, bool required)
            {
                Direction = direction;
                Type = type;
                Name = name;
                Required = required;
            }

            public string Direction { get; }
            public string Type { get; }
            public string Name { get; }
            public bool Required { get; }

            public static Parameter Parse(string text)
            {
                string[] parts = text.Split(':');
                if (parts.Length < 3 || !new[] { "in", "out", "inout" }.Contains(parts[0]))
                {
                    throw new FormatException("a parameter is in|out|inout:TYPE:NAME[:optional], not " + text);
                }
                return new Parameter(parts[0], parts[1], parts[2], !(parts.Length > 3 && parts[3] == "optional"));
            }
        }
    }
}
