// Stand-in for the host framework's component root: what the root of a component (application, GLL) says about
// the component: its name, members, version information, icon, configuration entries and output folder.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Dfir.Component
{
    public class ComponentRoot
    {
        public ComponentRoot(string componentName, IEnumerable<ComponentMember> members)
        {
            ComponentName = componentName;
            Members = members.ToList();
        }

        public string ComponentName { get; }

        public IReadOnlyList<ComponentMember> Members { get; }

        public FileVersionInformation FileVersionInformation { get; set; } = new FileVersionInformation();

        /// <summary>The .ico file of the built application, or null for none.</summary>
        public string IconFilePath { get; set; }

        /// <summary>Entries of the built application's configuration file: section, then key and value.</summary>
        public IDictionary<string, IDictionary<string, string>> ConfigurationEntries { get; } = new Dictionary<string, IDictionary<string, string>>();

        /// <summary>The folder the component's files are built into.</summary>
        public string OutputFolderPath { get; set; }

        /// <summary>The name of the built file, without its extension.</summary>
        public string OutputFileName { get; set; }

        public IEnumerable<ComponentMember> EnumerateExportedMembers() => Members.Where(m => m.IsExported);

        public IEnumerable<ComponentMember> EnumerateTopLevelMembers() => Members.Where(m => m.IsTopLevel);
    }
}
