using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Component;
using NationalInstruments.Linking;

namespace NativeTargetExample
{
    /// <summary>
    /// A build specification file of a component (application or GLL), read line by line (README, "Build
    /// specification files"): a keyword and its argument per line, '#' starts a comment. Paths are relative to the file.
    /// </summary>
    public sealed class BuildAppSpec
    {
        /// <summary>
        /// Only Read creates a spec, so every spec has a name, an output folder and at least one
        /// VI.
        /// </summary>
        private BuildAppSpec()
        {
        }

        public string Name { get; private set; }

        public FileVersionInformation Version { get; } = new FileVersionInformation();

        public string IconPath { get; private set; }

        /// <summary>The VI files: top-level VIs of an application, exported VIs of a GLL.</summary>
        public List<ViFile> Vis { get; } = new List<ViFile>();

        /// <summary>The .ini entries: section, then key and value.</summary>
        public Dictionary<string, IDictionary<string, string>> Ini { get; } = new Dictionary<string, IDictionary<string, string>>();

        public string OutputFolder { get; private set; }

        /// <summary>The buildapp/buildgll command: reads the spec file args[1], builds the component and reports.</summary>
        public static int RunCommand(string[] args, DfirRootRuntimeType runtimeType)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: " + args[0] + " <spec>");
                return 1;
            }
            BuildAppSpec spec;
            try
            {
                spec = Read(args[1]);
            }
            catch (Exception e) when (e is FormatException || e is IOException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            using (var host = new PluginHost(typeof(NationalInstruments.NativeTarget.Compiler.NativeCompileSignature).Assembly))
            {
                var root = spec.Build(host, runtimeType, out var package);
                return spec.Report(root, package);
            }
        }

        /// <summary>Reads <paramref name="path"/>; a line it does not understand throws FormatException.</summary>
        public static BuildAppSpec Read(string path)
        {
            var spec = new BuildAppSpec();
            // Relative paths in the spec resolve against the spec's own folder, not the current
            // directory.
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            int number = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                number++;
                // A '#' anywhere ends the line, so no value can contain '#'.
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                // The keyword runs up to the first space and the trimmed rest is its argument.
                // Every keyword needs an argument, so a bare keyword is an error.
                int space = line.IndexOf(' ');
                string keyword = space < 0 ? line : line.Substring(0, space);
                string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
                // Every error names the file and the 1-based line number.
                Func<string, FormatException> error = message => new FormatException(path + ":" + number + ": " + message + ".");
                if (argument.Length == 0)
                {
                    throw error("'" + keyword + "' needs an argument");
                }
                switch (keyword)
                {
                    case "name": spec.Name = argument; break;
                    case "version":
                        Version parsed;
                        if (!System.Version.TryParse(argument, out parsed) || parsed.Build < 0 || parsed.Revision < 0)
                        {
                            throw error("a version is major.minor.build.revision");
                        }
                        spec.Version.FileVersion = parsed;
                        break;
                    case "company": spec.Version.CompanyName = argument; break;
                    case "product": spec.Version.ProductName = argument; break;
                    case "description": spec.Version.FileDescription = argument; break;
                    case "copyright": spec.Version.LegalCopyright = argument; break;
                    // For name, icon and output, a repeated line overwrites the earlier one; vi
                    // lines add up.
                    case "icon": spec.IconPath = Path.Combine(folder, argument); break;
                    case "vi": spec.Vis.Add(ViFile.Read(Path.Combine(folder, argument))); break;
                    case "output": spec.OutputFolder = Path.Combine(folder, argument); break;
                    case "ini":
                        // Format "ini <section> <key>=<value>": the section runs up to the first
                        // space, the key is trimmed, and the value is kept as written. "ini Setup
                        // mode = fast" gives section "Setup", key "mode" and value " fast". No
                        // '=', or an '=' before the first space, is rejected.
                        int equals = argument.IndexOf('=');
                        int sectionEnd = argument.IndexOf(' ');
                        if (sectionEnd < 0 || equals < sectionEnd)
                        {
                            throw error("'ini' takes a section and key=value");
                        }
                        string section = argument.Substring(0, sectionEnd);
                        if (!spec.Ini.ContainsKey(section))
                        {
                            spec.Ini[section] = new Dictionary<string, string>();
                        }
                        // A repeated key in the same section overwrites the earlier value.
                        spec.Ini[section][argument.Substring(sectionEnd + 1, equals - sectionEnd - 1).Trim()] = argument.Substring(equals + 1);
                        break;
                    default: throw error("unknown keyword '" + keyword + "'");
                }
            }
            // Checked only after every line is read, so keywords may come in any order.
            if (spec.Name == null || spec.OutputFolder == null || spec.Vis.Count == 0)
            {
                throw new FormatException(path + ": a build specification needs 'name', 'output' and at least one 'vi'.");
            }
            // Set after reading, so it follows the last 'name' line.
            spec.Version.OriginalFileName = spec.Name;
            return spec;
        }

        /// <summary>
        /// Builds the component on the host's target: the VIs' sources go to the host, the component's root (of
        /// <paramref name="runtimeType"/>, its members the spec's VIs) is compiled, and the root comes back with its
        /// messages. The built package is null when nothing was built.
        /// </summary>
        public DfirRoot Build(PluginHost host, DfirRootRuntimeType runtimeType, out NationalInstruments.ExecutionFramework.IBuiltPackage package)
        {
            var members = new List<ComponentMember>();
            foreach (var vi in Vis)
            {
                // Callees are added before their callers. A callee reached from several VIs is
                // added once for each VI that reaches it.
                foreach (var file in vi.HierarchyCalleesFirst())
                {
                    host.Sources.AddSource(file.QualifiedName, file.BuildDfir);
                }
                bool application = runtimeType == DfirRootRuntimeType.ApplicationComponentType;
                // The two flags are always opposite: the first is set for an application, the
                // second for any other root kind, which matches the top-level and exported VIs of
                // Vis.
                members.Add(new ComponentMember(vi.QualifiedName, application, !application));
            }
            var name = ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(Name), ViFile.ComponentName);
            var specAndQName = new SpecAndQName(host.Compiler.CreateDefaultBuildSpec(name, ReadOnlySymbolTable.Empty), name);
            var root = DfirRoot.Create(specAndQName);
            root.RuntimeType = runtimeType;
            var component = new ComponentRoot(Name, members) { OutputFolderPath = OutputFolder, IconFilePath = IconPath, FileVersionInformation = Version };
            foreach (var section in Ini)
            {
                component.ConfigurationEntries[section.Key] = section.Value;
            }
            root.SetComponentRoot(component);
            // The root is registered as a source under its own name, so the compiler gets this
            // same prebuilt root and not a new one.
            host.Sources.AddSource(name, spec => root);
            // GetResult blocks, and it rethrows the compile's own exception rather than an
            // AggregateException.
            var information = host.Compiler.CompileAsync(specAndQName, root).GetAwaiter().GetResult();
            package = information.CompileSignature == null ? null : host.Compiler.GetBuiltPackage(information.CompileCacheEntry.BuiltPackageToken);
            return root;
        }

        /// <summary>Prints the root's and the members' messages and what was built; 0 when something was built.</summary>
        public int Report(DfirRoot root, NationalInstruments.ExecutionFramework.IBuiltPackage package)
        {
            // The root's messages come first, then each member's, each prefixed with the name it
            // belongs to.
            var component = root.GetComponentRoot();
            foreach (var message in root.GetDfirMessages())
            {
                Console.WriteLine(Name + ": " + message);
            }
            foreach (var member in component.Members)
            {
                foreach (var message in member.GetDfirMessages())
                {
                    Console.WriteLine(member.ExtendedQualifiedName + ": " + message);
                }
            }
            if (package == null)
            {
                Console.WriteLine("nothing built");
                return 2;
            }
            Console.WriteLine("built " + package.GetType().Name + " into " + OutputFolder + ":");
            // The ordinal sort keeps the listing stable across cultures. Every file in the folder
            // is listed, including files that were already there before the build.
            foreach (var file in Directory.GetFiles(OutputFolder).OrderBy(f => f, StringComparer.Ordinal))
            {
                Console.WriteLine("  " + Path.GetFileName(file) + " (" + new FileInfo(file).Length.ToString(CultureInfo.InvariantCulture) + " bytes)");
            }
            return 0;
        }
    }
}
