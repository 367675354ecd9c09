// Stand-in for the host framework's project file reader (NationalInstruments.SourceModel.Persistence): reads a
// project file's XML into a project, checking the file's namespace versions against the exported namespace schemas,
// and creating its user settings and definitions through the element factories (XmlParserFactoryMethod).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>
    /// Reads project files of the form
    /// <c>&lt;Project xmlns="urn:host-framework:project"&gt;&lt;NamespaceVersion Name="ns" Version="4.5.0f0"/&gt;
    /// ...settings and definitions...&lt;/Project&gt;</c>.
    /// </summary>
    public sealed class ProjectFileReader
    {
        private static readonly XName _projectName = XName.Get("Project", Namespaces.PlatformFramework);
        private static readonly XName _namespaceVersionName = XName.Get("NamespaceVersion", Namespaces.PlatformFramework);
        private readonly ICompositionHost _host;
        private readonly XmlElementParser _parser;

        public ProjectFileReader(ICompositionHost host, params Assembly[] assemblies)
        {
            _host = host;
            _parser = new XmlElementParser(host, assemblies);
        }

        /// <summary>The versions the last file read was written with, by namespace name.</summary>
        public IDictionary<string, SchemaVersion> FileVersions { get; } = new Dictionary<string, SchemaVersion>();

        /// <summary>The exported schema of the namespace, or null when none is exported.</summary>
        public NamespaceSchema SchemaOf(string namespaceName) =>
            _host.GetExports<NamespaceSchema>()
                .FirstOrDefault(e => e.Metadata.TryGetValue("NamespaceName", out object name) && (string)name == namespaceName)?.Value;

        /// <summary>
        /// Reads <paramref name="file"/> into <paramref name="project"/>: its user settings and definitions. Throws
        /// <see cref="XmlParserException"/> when the file is not a project, names a namespace version no schema can
        /// read, or holds an element the parser cannot create.
        /// </summary>
        public void Read(XDocument file, Project project)
        {
            if (file.Root?.Name != _projectName)
            {
                throw new XmlParserException($"Not a project file: the root element is {file.Root?.Name}, not {_projectName}.");
            }
            FileVersions.Clear();
            foreach (XElement stated in file.Root.Elements(_namespaceVersionName))
            {
                string namespaceName = (string)stated.Attribute("Name");
                NamespaceSchema schema = SchemaOf(namespaceName)
                    ?? throw new XmlParserException($"No schema reads the namespace {namespaceName}.");
                SchemaVersion version = ParseVersion((string)stated.Attribute("Version"));
                if (!schema.CanRead(version))
                {
                    throw new XmlParserException($"The file was written with version {version} of {namespaceName} ({schema.FeatureSetName}); "
                        + $"this version reads {schema.OldestCompatibleVersion} to {schema.Version}.");
                }
                FileVersions[namespaceName] = version;
            }
            foreach (XElement xml in file.Root.Elements().Where(e => e.Name != _namespaceVersionName))
            {
                switch (_parser.Parse(xml))
                {
                    case UserSetting setting:
                        project.SetUserSetting(setting);
                        break;
                    case Definition definition:
                        project.Definitions.Add(definition);
                        break;
                    default:
                        throw new XmlParserException($"{xml.Name} is neither a user setting nor a definition.");
                }
            }
        }

        private static SchemaVersion ParseVersion(string text)
        {
            try
            {
                return SchemaVersion.Parse(text);
            }
            catch (System.FormatException e)
            {
                throw new XmlParserException(e.Message, e);
            }
        }
    }
}
