using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Section of an INI file.
    /// </summary>
    public class IniSection
    {
        /// <summary>
        /// Name of section.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Settings mapped to their respective values.
        /// </summary>
        public IReadOnlyDictionary<string, string> Settings { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of section.</param>
        /// <param name="settings">Settings of section.</param>
        public IniSection(string name, IDictionary<string, string> settings)
        {
            Verifier.VerifyArgumentIsNotNullOrEmpty(name, nameof(name));
            Verifier.VerifyArgumentIsNotNull(settings, nameof(settings));

            // Every key and value is checked before any state is set, so a rejected argument
            // leaves no partially built section.
            foreach (var setting in settings)
            {
                if (string.IsNullOrEmpty(setting.Key))
                {
                    throw new ArgumentException("Null or empty key found.");
                }

                if (string.IsNullOrEmpty(setting.Value))
                {
                    throw new ArgumentException("Key [" + setting.Key + "] has null or empty value");
                }
            }

            Name = name;
            // A copy is taken, so later changes to the caller's dictionary do not show up in
            // Settings.
            Settings = settings.ToDictionary(setting => setting.Key, setting => setting.Value);
        }
    }
}
