using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget;

namespace NativeTargetExample
{
    /// <summary>
    /// The refnum types a VI file names: refnum (generic), virefnum, occurrence, queue&lt;T&gt;,
    /// notifier&lt;T&gt;, dvr&lt;T&gt;, edvr&lt;T&gt; (an external data value reference), channel&lt;T&gt;
    /// (an asynchronous channel), dotnet&lt;type name&gt; (a .NET class refnum) and
    /// activex&lt;GUID[@major.minor],class[,interface]&gt; (the refnum of a class of a registered type
    /// library, made by the plug-in's ActiveX library manager as the host gets it).
    /// </summary>
    public static class RefnumTypes
    {
        /// <summary>The refnum type <paramref name="text"/> names, or unset when it names none; ArgumentException when it is malformed.</summary>
        public static NIType Parse(string text, string kind, IList<string> args, Func<string, NIType> parseType)
        {
            switch (kind ?? text)
            {
                case "refnum": return PFTypes.GenericRefnum;
                case "virefnum": return DfirTypes.VIRefnum;
                case "occurrence": return PFTypes.Occurrence;
                case "queue": return PFTypes.MakeQueue(parseType(args[0]));
                case "notifier": return PFTypes.MakeNotifier(parseType(args[0]));
                case "dvr": return PFTypes.MakeDataValueReference(parseType(args[0]));
                case "edvr": return PFTypes.MakeExternalDataValueReference(parseType(args[0]));
                case "channel": return DfirTypes.MakeAsyncChannelType(parseType(args[0]), PFTypes.Boolean);
                case "dotnet":
                    string name = string.Join(",", args);
                    var type = Type.GetType(name) ?? throw new ArgumentException("no .NET type " + name);
                    return type.ConvertDotNetTypeToNITypeDeprecated();
                case "activex":
                    return ActiveXClassType(args);
                default:
                    return NIType.Unset;
            }
        }

        private static NIType ActiveXClassType(IList<string> args)
        {
            if (args.Count < 2)
            {
                throw new ArgumentException("an ActiveX refnum is activex<GUID[@major.minor],class[,interface]>");
            }
            string[] library = args[0].Split('@');
            // A composition of its own, so that the libraries registered by now are seen.
            using (var host = new CompositionHost(typeof(ActiveXLibraryManager).Assembly))
            {
                return ActiveXClassType(host.GetActiveXLibraryManager(), library, args);
            }
        }

        private static NIType ActiveXClassType(ActiveXLibraryManager manager, string[] library, IList<string> args)
        {
            string[] version = library.Length > 1 ? library[1].Split('.') : null;
            var found = version == null ? manager.FindLibrary(Guid.Parse(library[0]))
                : manager.FindLibrary(Guid.Parse(library[0]), int.Parse(version[0], CultureInfo.InvariantCulture), int.Parse(version[1], CultureInfo.InvariantCulture));
            IList<ActiveXClass> classes;
            try
            {
                classes = found?.ListClasses().ToList() ?? throw new ArgumentException("no registered type library " + args[0]);
            }
            catch (ActiveXTypeLibraryLoadException e)
            {
                throw new ArgumentException(e.Message + ": " + args[0], e);
            }
            var activeXClass = classes.FirstOrDefault(c => c.Name == args[1]) ?? throw new ArgumentException($"no class {args[1]} in {found.Name}");
            return activeXClass.CreateActiveXType(ExposedInterface(activeXClass, args.Count > 2 ? args[2] : null));
        }

        /// <summary>
        /// The GUID of the interface <paramref name="name"/> among those the class implements (an interface: itself), or
        /// its default interface's for none; ArgumentException when the class has no interface of that name.
        /// </summary>
        public static Guid ExposedInterface(ActiveXClass activeXClass, string name)
        {
            if (name == null)
            {
                return activeXClass.InterfaceGuid;
            }
            var exposed = activeXClass.IsActiveXInterface ? new[] { activeXClass } : activeXClass.Interfaces;
            return (exposed.FirstOrDefault(i => i.Name == name) ?? throw new ArgumentException($"{activeXClass.Name} has no interface {name}")).InterfaceGuid;
        }
    }
}
