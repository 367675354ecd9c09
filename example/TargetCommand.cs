using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;

namespace NativeTargetExample
{
    /// <summary>
    /// The target job: reads a project file holding the target's element and its user settings, as the host reads
    /// it, and shows the target: its definition (made by the factory its attributes export), the namespace schema,
    /// the target envoy's build symbols, the automatic error handling setting and message texts of the target's
    /// message category.
    /// </summary>
    public static class TargetCommand
    {
        public const string Usage =
            "  target <project file> [--default on|off] [--set on|off] [<message key>...]\n" +
            "          the project's target: definition, schema, symbols, automatic error handling, message texts";

        /// <summary>The message category of the plug-in's compiler messages.</summary>
        private const string MessageCategory = "NativeTargetErrors";

        public static int Run(string[] args)
        {
            var words = new List<string>();
            bool? byDefault = null, setTo = null;
            // Options may appear anywhere. The first other word is the project file, and the rest
            // are message keys.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--default" || args[i] == "--set")
                {
                    if (i + 1 == args.Length || (args[i + 1] != "on" && args[i + 1] != "off"))
                    {
                        Console.Error.WriteLine(args[i] + " takes on or off; usage:\n" + Usage);
                        return 1;
                    }
                    // The pre-increment consumes the on/off word so it is not taken as a message
                    // key; args[i - 1] is then the option itself.
                    bool on = args[++i] == "on";
                    if (args[i - 1] == "--set")
                    {
                        setTo = on;
                    }
                    else
                    {
                        byDefault = on;
                    }
                }
                else
                {
                    words.Add(args[i]);
                }
            }
            if (words.Count == 0)
            {
                Console.Error.WriteLine("target needs a project file; usage:\n" + Usage);
                return 1;
            }
            try
            {
                return Show(XDocument.Load(words[0]), byDefault, setTo, words.Skip(1));
            }
            catch (Exception e) when (e is XmlParserException || e is XmlException || e is IOException || e is UnauthorizedAccessException)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
        }

        private static int Show(XDocument file, bool? byDefault, bool? setTo, IEnumerable<string> messageKeys)
        {
            var plugin = typeof(NativeTargetDefinition).Assembly;
            // The host is disposed only after everything has been printed, since the catalogs and
            // envoys use its composition.
            using (var plugHost = new PluginHost(plugin))
            {
                CompositionHost host = plugHost.Composition;
                Project project = plugHost.Project;
                var reader = new ProjectFileReader(host, plugin);
                reader.Read(file, project);
                // A file without a target exits 1 before any factory or setting is looked at.
                if (project.Definitions.Count == 0)
                {
                    Console.Error.WriteLine("error: the project file holds no target");
                    return 1;
                }
                var factories = new DefinitionFactoryCatalog(host, plugin);
                foreach (Definition definition in project.Definitions)
                {
                    ShowTarget(definition, plugHost, factories, reader);
                }

                // Set before the setting is read below, so the preference takes effect when the
                // project holds no setting of its own.
                if (byDefault.HasValue)
                {
                    AutomaticErrorHandlingExtensions.SetAutomaticErrorHandlingIsEnabledbyDefault(byDefault.Value);
                }
                // As the host does when its user changes the project's setting: made on the project when it has none.
                if (setTo == true)
                {
                    project.EnableAutomaticErrorHandling();
                }
                else if (setTo == false)
                {
                    project.DisableAutomaticErrorHandling();
                }
                // A setting stored on the project decides the label; otherwise it is a preference
                // only when --default was given.
                bool fromProject = project.GetUserSetting(AutomaticErrorHandlingUserSetting.ElementName) != null;
                Console.WriteLine("automatic error handling: " + (project.IsAutomaticErrorHandlingEnabled() ? "on" : "off")
                    + (fromProject ? " (project setting)" : byDefault.HasValue ? " (preference)" : " (host default)"));

                var texts = new CompilerErrorTextCatalog(host);
                foreach (string key in messageKeys)
                {
                    // The message description is tried first, then the attribute title.
                    string description = texts.GetDescription(new MessageDescriptor(MessageCategory, key));
                    string title = texts.GetAttributeTitle(MessageCategory, key);
                    Console.WriteLine($"{MessageCategory}:{key}: "
                        + (description != null ? "message \"" + description + "\"" : title != null ? "attribute title \"" + title + "\"" : "no text"));
                }
            }
            return 0;
        }

        private static void ShowTarget(Definition definition, PluginHost plugHost, DefinitionFactoryCatalog factories, ProjectFileReader reader)
        {
            XName name = definition.XmlElementName;
            Console.WriteLine($"target: {name.LocalName} in {name.NamespaceName}: {definition.GetType().Name}"
                + (definition.Host == plugHost.Composition ? ", composed" : ", not composed"));

            List<string> keywords = factories.KeywordsOf(name.LocalName).ToList();
            if (keywords.Count == 0)
            {
                Console.WriteLine("  definition factory: none binds to " + name.LocalName);
                // Without a factory there is no keyword to bind an envoy, so the schema and
                // symbols are skipped.
                return;
            }
            string created = string.Join(", ", keywords.Select(k => k + " -> " + factories.CreateDefinition(k).GetType().Name));
            Console.WriteLine("  definition factory: " + keywords[0] + " (creates by keyword: " + created + ")");

            NamespaceSchema schema = reader.SchemaOf(name.NamespaceName);
            // A namespace without a schema prints no schema line.
            if (schema != null)
            {
                Console.WriteLine($"  schema: \"{schema.FeatureSetName}\", version {schema.Version}, reads {schema.OldestCompatibleVersion} to {schema.Version}; "
                    + (reader.FileVersions.TryGetValue(name.NamespaceName, out SchemaVersion version) ? "file written with " + version : "file states no version"));
            }

            // The target's envoy binds its services by the name of the target's definition factory: the host's target
            // envoy for the desktop target, another envoy of the project for any other.
            Envoy envoy = keywords[0] == plugHost.TargetEnvoy.Keyword ? plugHost.TargetEnvoy : new Envoy(plugHost.Project, keywords[0]);
            foreach (ISymbolTableProvider provider in envoy.QueryService<ISymbolTableProvider>())
            {
                Console.WriteLine($"  symbols ({provider.Level}): "
                    + string.Join(", ", provider.SymbolTableForChildren.Select(s => s.Name + "=" + s.Value)));
            }
        }
    }
}
