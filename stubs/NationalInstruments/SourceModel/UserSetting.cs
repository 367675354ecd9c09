// Stand-in for the host framework's project user setting (NationalInstruments.SourceModel.UserSetting).
namespace NationalInstruments.SourceModel
{
    /// <summary>A setting persisted in a project file.</summary>
    public abstract class UserSetting : Element
    {
        /// <summary>Parser constructor.</summary>
        protected UserSetting()
        {
        }

        protected UserSetting(Project project)
        {
            Project = project;
        }

        public Project Project { get; }
    }
}
