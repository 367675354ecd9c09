using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Composition;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Extension methods for Automatic Error Handling.
    /// </summary>
    public static class AutomaticErrorHandlingExtensions
    {
        /// <summary>
        /// Preference key. Changing it makes previously stored preference values unreachable.
        /// </summary>
        private const string IsEnabledByDefaultName = "AutomaticErrorHandlingIsEnabledByDefault";

        /// <summary>Disable automatic error handling for the specified project</summary>
        /// <param name="project">Project for which the feature is being set</param>
        public static void DisableAutomaticErrorHandling(this Project project)
        {
            // Reuses the project's setting if one exists, otherwise creates and attaches one. The
            // cast throws if a different type is stored under this element name.
            var aeh = (AutomaticErrorHandlingUserSetting)project.GetUserSetting(AutomaticErrorHandlingUserSetting.ElementName) ??
                      project.CreateAutomaticErrorHandlingUserSetting();
            aeh.AutomaticErrorHandlingEnabled = false;
        }

        /// <summary>Enable automatic error handling for the specified project</summary>
        /// <param name="project">Project for which the feature is being set</param>
        public static void EnableAutomaticErrorHandling(this Project project)
        {
            var aeh = (AutomaticErrorHandlingUserSetting)project.GetUserSetting(AutomaticErrorHandlingUserSetting.ElementName) ??
                      project.CreateAutomaticErrorHandlingUserSetting();
            aeh.AutomaticErrorHandlingEnabled = true;
        }

        /// <summary>Create the automatic error handling user setting on the project</summary>
        /// <param name="project">Project</param>
        /// <returns>AutomaticErrorHandlingUserSetting object that was created.</returns>
        public static AutomaticErrorHandlingUserSetting CreateAutomaticErrorHandlingUserSetting(this Project project)
        {
            // Registers the setting on the project. Its initial value is the host default, which
            // the later Enable or Disable call then overwrites.
            var aeh = new AutomaticErrorHandlingUserSetting(project);
            project.SetUserSetting(aeh);
            return aeh;
        }

        /// <summary>Check to see if automatic error handling is enabled in this project.</summary>
        /// <param name="project">Project to be checked</param>
        /// <returns>True if AEH is enabled, False if not.</returns>
        public static bool IsAutomaticErrorHandlingEnabled(this Project project)
        {
            var aeh = (AutomaticErrorHandlingUserSetting)project.GetUserSetting(AutomaticErrorHandlingUserSetting.ElementName);
            var host = project.Host;
            // Without a project setting, the preference decides, then the host default. Once
            // Enable or Disable has run, the preference no longer applies to this project.
            return aeh != null ? aeh.AutomaticErrorHandlingEnabled : GetAutomaticErrorHandlingIsEnabledByDefault(host);
        }

        /// <summary>
        /// Gets Automatic Error Handling Feature IsEnabledByDefault
        /// </summary>
        /// <param name="host">Composition Host</param>
        /// <returns>Is Feature EnabledByDefault?</returns>
        public static bool GetAutomaticErrorHandlingIsEnabledByDefault(ICompositionHost host)
        {
            // The host default is used only when no preference value has been stored.
            bool defaultVal = host.IsAutomaticErrorHandlingEnabledByDefault();
            return PreferencesHelper.GetPreference<bool>(typeof(AutomaticErrorHandlingExtensions), IsEnabledByDefaultName, defaultVal);
        }

        /// <summary>
        /// Sets Automatic Error Handling Feature IsEnabledByDefault.
        /// </summary>
        /// <param name="value">Desired value.</param>
        public static void SetAutomaticErrorHandlingIsEnabledbyDefault(bool value)
        {
            // This affects only projects that have no AutomaticErrorHandlingUserSetting of their
            // own.
            PreferencesHelper.SetPreference(typeof(AutomaticErrorHandlingExtensions), IsEnabledByDefaultName, value);
        }
    }
}
