// Stand-in for the host framework's project (NationalInstruments.SourceModel.Project).
using System.Collections.Generic;
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel
{
    /// <summary>A project: its host and its user settings, one per XML element name.</summary>
    public class Project
    {
        private readonly Dictionary<string, UserSetting> _userSettings = new Dictionary<string, UserSetting>();

        public Project(ICompositionHost host)
        {
            Host = host;
        }

        public ICompositionHost Host { get; }

        /// <summary>The setting stored under this XML element name, or null.</summary>
        public UserSetting GetUserSetting(string elementName)
        {
            _userSettings.TryGetValue(elementName, out UserSetting setting);
            return setting;
        }

        /// <summary>Stores the setting under its XML element name, replacing any earlier one.</summary>
        public void SetUserSetting(UserSetting setting)
        {
            _userSettings[setting.XmlElementName.LocalName] = setting;
        }

        /// <summary>The definitions (targets) the project file holds.</summary>
        public IList<Definition> Definitions { get; } = new List<Definition>();
    }
}
