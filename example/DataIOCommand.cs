using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.IO;
using NationalInstruments.DataTypes;

namespace NativeTargetExample
{
    /// <summary>
    /// The data IO job: one step on a data file per call, through the plug-in's data IO provider
    /// as the host gets it (the MEF <see cref="IDataIOProvider"/> export of typeset LVTDMS). Each call
    /// opens a session, does its step and closes the session, so what it wrote is in the file.
    /// </summary>
    public static class DataIOCommand
    {
        public const string Usage =
            "  dataio <file> [--mode <FileOpenMode>] [--channels] [--time <seconds>] <verb> [arguments]\n" +
            "          open | write <group> <data> <type> <value>... | record <group> <data> <type> new|append <value>...\n" +
            "          read <group> <data> [<offset> [<count> [<type>]]] | setprop <group|-> <data|-> <name>[:<type>]=<value>...\n" +
            "          getprop <group|-> <data|-> [<name>...] | groups | items <group> | channels <group> [<data>]\n" +
            "          rename <group> <data> <new> | renamegroup <group> <new> | delete <group> [<data>]\n" +
            "          deletechannel <group|-> <channel> | type <group> <data> | size <group> [<data>]";

        private static readonly string[] _readingVerbs = { "read", "getprop", "groups", "items", "channels", "type", "size" };

        private static readonly string[] _verbs = _readingVerbs.Concat(new[]
            { "open", "write", "record", "setprop", "rename", "renamegroup", "delete", "deletechannel" }).ToArray();

        /// <summary>The scalar types a command line names, with the managed type of their values.</summary>
        private static readonly Dictionary<string, Tuple<NIType, Type>> _scalarTypes = new Dictionary<string, Tuple<NIType, Type>>(StringComparer.OrdinalIgnoreCase)
        {
            { "Boolean", Tuple.Create(PFTypes.Boolean, typeof(bool)) }, { "Int8", Tuple.Create(PFTypes.Int8, typeof(sbyte)) },
            { "Int16", Tuple.Create(PFTypes.Int16, typeof(short)) }, { "Int32", Tuple.Create(PFTypes.Int32, typeof(int)) },
            { "Int64", Tuple.Create(PFTypes.Int64, typeof(long)) }, { "UInt8", Tuple.Create(PFTypes.UInt8, typeof(byte)) },
            { "UInt16", Tuple.Create(PFTypes.UInt16, typeof(ushort)) }, { "UInt32", Tuple.Create(PFTypes.UInt32, typeof(uint)) },
            { "UInt64", Tuple.Create(PFTypes.UInt64, typeof(ulong)) }, { "Single", Tuple.Create(PFTypes.Single, typeof(float)) },
            { "Double", Tuple.Create(PFTypes.Double, typeof(double)) }, { "String", Tuple.Create(PFTypes.String, typeof(string)) },
        };

        /// <summary>
        /// args[0] is the command name and is skipped. Too few words surface as
        /// ArgumentOutOfRangeException from a list index. That catch must stay ahead of the general
        /// one, because ArgumentOutOfRangeException is an ArgumentException and would otherwise
        /// print its own message.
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
            catch (Exception e) when (e is NIErrorException || e is FileNotFoundException || e is UnauthorizedAccessException
                || e is NotSupportedException || e is FormatException || e is ArgumentException || e is OverflowException)
            {
                // FileNotFoundException gets a short fixed message instead of its own; every other
                // listed error prints its message. Both end with exit code 1.
                Console.Error.WriteLine("error: " + (e is FileNotFoundException ? "file not found" : e.Message));
                return 1;
            }
        }

        /// <summary>
        /// Options may stand anywhere among the words. Every other word is positional, in order:
        /// file, verb, then the verb's arguments.
        /// </summary>
        private static int Run(List<string> args)
        {
            var words = new List<string>();
            FileOpenMode? mode = null;
            bool channelNames = false;
            PrecisionDateTime? time = null;
            for (int i = 0; i < args.Count; i++)
            {
                switch (args[i])
                {
                    case "--mode":
                        // Enum.Parse ignores case here. An unknown mode name throws
                        // ArgumentException, which Run reports.
                        mode = (FileOpenMode)Enum.Parse(typeof(FileOpenMode), args[++i], true);
                        break;
                    case "--channels":
                        channelNames = true;
                        break;
                    case "--time":
                        // The parsed number is the first constructor argument, with 0 as the
                        // second.
                        time = new PrecisionDateTime(long.Parse(args[++i], CultureInfo.InvariantCulture), 0);
                        break;
                    default:
                        words.Add(args[i]);
                        break;
                }
            }
            if (words.Count < 2)
            {
                Console.Error.WriteLine("dataio needs a file and a verb");
                return 1;
            }
            string path = words[0], verb = words[1];
            var a = words.Skip(2).ToList();
            // An unknown verb is rejected before the plug-in assembly is composed.
            if (!_verbs.Contains(verb))
            {
                Console.Error.WriteLine("unknown dataio verb: " + verb);
                return 1;
            }
            using (var host = new CompositionHost(typeof(NativeDataIOProvider).Assembly))
            {
                // Single requires exactly one IDataIOProvider export whose Typeset metadata is
                // LVTDMS.
                var provider = host.GetExports<IDataIOProvider>().Single(e => (string)e.Metadata["Typeset"] == "LVTDMS").Value;
                // Deleting works on the path alone, so these verbs return before any session is
                // opened.
                if (verb == "delete" || verb == "deletechannel")
                {
                    if (verb == "delete")
                    {
                        provider.DeleteData(path, a[0], Arg(a, 1));
                    }
                    else
                    {
                        provider.DeleteChannel(path, Name(a[0]), a[1]);
                    }
                    Console.WriteLine("deleted");
                    return 0;
                }
                // An explicit --mode wins. Otherwise reading verbs open read-only, and every other
                // verb uses OpenOrCreate, so a missing file is created.
                var openMode = mode ?? (_readingVerbs.Contains(verb) ? FileOpenMode.OpenReadOnly : FileOpenMode.OpenOrCreate);
                var session = provider.NewSession(path, openMode, time);
                // The session is disposed even when the step throws; closing it is what leaves the
                // writes in the file.
                try
                {
                    // Set before the step so that every provider call below sees it.
                    session.TreatDataNamesAsChannelNames = channelNames;
                    return Step(provider, session, verb, a, openMode);
                }
                finally
                {
                    ((IDisposable)session).Dispose();
                }
            }
        }

        /// <summary>
        /// a holds the words after the verb. A missing position throws ArgumentOutOfRangeException,
        /// which Run reports as too few arguments.
        /// </summary>
        private static int Step(IDataIOProvider provider, IDataIOSession session, string verb, List<string> a, FileOpenMode mode)
        {
            switch (verb)
            {
                case "open":
                    Console.WriteLine($"opened {session.FilePath} ({mode})");
                    return 0;
                case "write":
                {
                    var type = ParseType(a[2]);
                    provider.WriteData(session, a[0], a[1], type, ParseValue(type, a.Skip(3).ToList()));
                    Console.WriteLine($"wrote {a[0]}/{a[1]}");
                    return 0;
                }
                case "record":
                {
                    var type = ParseType(a[2]);
                    // The mode word is checked before any values are parsed. "new" passes true
                    // below, "append" passes false.
                    if (a[3] != "new" && a[3] != "append")
                    {
                        throw new FormatException("record takes new or append");
                    }
                    provider.RecordData(session, a[0], a[1], type, ParseValue(type, a.Skip(4).ToList()), a[3] == "new");
                    Console.WriteLine($"recorded {a[0]}/{a[1]} ({a[3]})");
                    return 0;
                }
                case "read":
                {
                    // Without an offset, reading starts at 0. Without a count, -1 is passed.
                    long offset = a.Count > 2 ? long.Parse(a[2], CultureInfo.InvariantCulture) : 0;
                    long count = a.Count > 3 ? long.Parse(a[3], CultureInfo.InvariantCulture) : -1;
                    // No type word passes null rather than a parsed type.
                    NIType? type = a.Count > 4 ? ParseType(a[4]) : (NIType?)null;
                    var value = provider.ReadData(session, a[0], a[1], type, offset, count, out bool endOfData);
                    Console.WriteLine("values: " + Show(value));
                    Console.WriteLine("end of data: " + (endOfData ? "yes" : "no"));
                    return 0;
                }
                case "setprop":
                {
                    var names = new List<string>();
                    var values = new List<object>();
                    // a[0] and a[1] are the group and data names ("-" for none); each later word
                    // is one property.
                    foreach (var pair in a.Skip(2))
                    {
                        int equals = pair.IndexOf('=');
                        if (equals < 0)
                        {
                            throw new FormatException("a property is <name>[:<type>]=<value>");
                        }
                        // A limit of 2 means only the first colon splits name from type. IndexOf
                        // takes the first '=', so "note=a=b" sets note to "a=b".
                        var nameAndType = pair.Substring(0, equals).Split(new[] { ':' }, 2);
                        // A property without ":type" is written as a String.
                        var type = nameAndType.Length == 2 ? ParseType(nameAndType[1]) : PFTypes.String;
                        names.Add(nameAndType[0]);
                        values.Add(ParseValue(type, new List<string> { pair.Substring(equals + 1) }));
                    }
                    provider.SetProperties(session, Name(a[0]), Name(a[1]), names.ToArray(), values.ToArray());
                    Console.WriteLine($"set {names.Count} properties");
                    return 0;
                }
                case "getprop":
                {
                    // No names passes null, not an empty array.
                    provider.GetProperties(session, Name(a[0]), Name(a[1]), a.Count > 2 ? a.Skip(2).ToArray() : null, out var names, out var values);
                    for (int i = 0; i < names.Length; i++)
                    {
                        Console.WriteLine($"{names[i]} = {Show(values[i])} ({values[i]?.GetType().Name ?? "void"})");
                    }
                    return 0;
                }
                case "groups":
                    PrintNames(provider.GetGroups(session));
                    return 0;
                case "items":
                    PrintNames(provider.GetDataItems(session, a[0]));
                    return 0;
                case "channels":
                    // With one argument this lists the group's channels; a data name selects the
                    // two-name overload.
                    PrintNames(a.Count > 1 ? provider.GetChannels(session, a[0], a[1]) : provider.GetChannels(session, a[0]));
                    return 0;
                case "rename":
                    provider.RenameData(session, a[0], a[1], a[2]);
                    Console.WriteLine($"renamed {a[0]}/{a[1]} to {a[2]}");
                    return 0;
                case "renamegroup":
                    provider.RenameGroup(session, a[0], a[1]);
                    Console.WriteLine($"renamed {a[0]} to {a[1]}");
                    return 0;
                case "type":
                    Console.WriteLine(provider.GetDataType(session, a[0], a[1]));
                    return 0;
                // Only size reaches this branch: _verbs was checked, and delete and deletechannel
                // returned before a session.
                default: // size
                    Console.WriteLine(provider.GetDimensionSize(session, a[0], Arg(a, 1)));
                    return 0;
            }
        }

        /// <summary>A name argument; "-" stands for none.</summary>
        private static string Name(string word) => word == "-" ? null : word;

        /// <summary>
        /// A missing position and "-" both give null.
        /// </summary>
        private static string Arg(List<string> a, int index) => a.Count > index ? Name(a[index]) : null;

        /// <summary>A type: a scalar name (Double, Int32, String, Boolean, ...), "[]" after it for a 1D array.</summary>
        private static NIType ParseType(string text)
        {
            // Only one "[]" is stripped, so "Double[]" is a 1D Double array and "Double[][]" is
            // rejected.
            bool isArray = text.EndsWith("[]", StringComparison.Ordinal);
            if (!_scalarTypes.TryGetValue(isArray ? text.Substring(0, text.Length - 2) : text, out var entry))
            {
                throw new FormatException("unknown type " + text + "; types: " + string.Join(", ", _scalarTypes.Keys) + ", each with [] for an array");
            }
            return isArray ? entry.Item1.MakeArray(1) : entry.Item1;
        }

        /// <summary>The value of <paramref name="type"/> the words give: one word for a scalar, any number for an array.</summary>
        private static object ParseValue(NIType type, List<string> words)
        {
            bool isArray = type.IsArray();
            var scalar = isArray ? type.GetElementType() : type;
            // First always matches, because every type here comes from _scalarTypes (ParseType or
            // PFTypes.String).
            var elementType = _scalarTypes.Values.First(t => t.Item1 == scalar).Item2;
            // An array accepts any number of words, including none, which gives an empty array.
            if (!isArray && words.Count != 1)
            {
                throw new FormatException($"a {type} takes one value");
            }
            var values = Array.CreateInstance(elementType, words.Count);
            for (int i = 0; i < words.Count; i++)
            {
                // Invariant culture, so "1.5" always means one and a half. A value out of the
                // element type's range throws OverflowException.
                values.SetValue(Convert.ChangeType(words[i], elementType, CultureInfo.InvariantCulture), i);
            }
            // A scalar is the single element of the one-element array.
            return isArray ? values : values.GetValue(0);
        }

        private static string Show(object value)
        {
            // Strings are IEnumerable of char, so they are excluded here to print quoted. Nested
            // arrays recurse.
            if (value is IEnumerable list && !(value is string))
            {
                return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
            }
            return value is string text ? "\"" + text + "\"" : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "(none)";
        }

        private static void PrintNames(IEnumerable<string> names)
        {
            // A null list prints nothing.
            foreach (var name in names ?? Enumerable.Empty<string>())
            {
                Console.WriteLine(name);
            }
        }
    }
}
