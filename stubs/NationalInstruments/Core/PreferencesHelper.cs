// Stand-in for the host framework's user preferences (NationalInstruments.Core.PreferencesHelper):
// values kept per owner type and name for the life of the process.
using System;
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    public static class PreferencesHelper
    {
        private static readonly Dictionary<string, object> _preferences = new Dictionary<string, object>();

        /// <summary>The stored value, or <paramref name="defaultValue"/> when none is stored.</summary>
        public static T GetPreference<T>(Type owner, string name, T defaultValue)
        {
            lock (_preferences)
            {
                return _preferences.TryGetValue(owner.FullName + "." + name, out object value) ? (T)value : defaultValue;
            }
        }

        public static void SetPreference<T>(Type owner, string name, T value)
        {
            lock (_preferences)
            {
                _preferences[owner.FullName + "." + name] = value;
            }
        }
    }
}
