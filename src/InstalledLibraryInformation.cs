/*
 * Builds, once in the constructor, a list of the type libraries registered under the TypeLib key
 * of HKEY_CLASSES_ROOT, sorted by display name. Each subkey name is parsed as a library GUID. Each
 * version subkey that has a default value becomes a TypeLibraryInformation. The file path comes
 * from a chosen language subkey and the first platform subkey present under it. The registry is
 * not read again later.
 */
using NationalInstruments.NativeTarget.Resources;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace NationalInstruments.NativeTarget
{
    sealed class InstalledLibraryInformation
    {
        #region Constructor
        internal InstalledLibraryInformation()
        {
            ListOfInstalledTypeLibraries = CreateListOfInstalledTypeLibraries();
        }
        #endregion

        #region Private Constants
        private const string TypeLibName = "TypeLib";
        private const string LanguageNeutralId = "0";
        private const string LanguageEnglishId = "9";
        private const string FlagsName = "FLAGS";
        private const string HelpDirName = "HELPDIR";
        #endregion

        #region Private Variables
        /// <summary>
        /// The order sets the preference: a win64 entry is used before win32, and win32 before
        /// win16.
        /// </summary>
        private static readonly List<string> _pathsList = new List<string>() { "win64", "win32", "win16" };
        #endregion

        #region Internal Properties
        internal IEnumerable<TypeLibraryInformation> ListOfInstalledTypeLibraries { get; }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// Returns an empty list when the TypeLib key is absent. A subkey name that is not a GUID
        /// makes Guid.Parse throw, and that exception leaves the constructor.
        /// </summary>
        private IEnumerable<TypeLibraryInformation> CreateListOfInstalledTypeLibraries()
        {
            var installedTypeLibraryInformation = new List<TypeLibraryInformation>();

            RegistryKey typeLibRegistryKey = GetTypeLibRegistryKey();
            if (typeLibRegistryKey != null)
            {
                foreach (string typeLibRegKeyStr in typeLibRegistryKey.GetSubKeyNames())
                {
                    List<TypeLibraryInformation> libsTypeLib = GetLibraryInformationForTypeId(typeLibRegistryKey.OpenSubKey(typeLibRegKeyStr), Guid.Parse(typeLibRegKeyStr));
                    installedTypeLibraryInformation.AddRange(libsTypeLib);
                }
            }
            // string.CompareTo uses the current culture, so the order can differ between locales.
            installedTypeLibraryInformation.Sort((lib1, lib2) => lib1.LibraryName.CompareTo(lib2.LibraryName));
            return installedTypeLibraryInformation;
        }

        private static RegistryKey GetTypeLibRegistryKey()
        {
            return Registry.ClassesRoot.OpenSubKey(TypeLibName);
        }

        private static List<TypeLibraryInformation> GetLibraryInformationForTypeId(RegistryKey typeIdRegistry, Guid typeLibIdentifier)
        {
            var libraryInformation = new List<TypeLibraryInformation>();

            if (typeIdRegistry != null)
            {
                foreach (string versionInfo in typeIdRegistry.GetSubKeyNames())
                {
                    RegistryKey versionRegistryKey = typeIdRegistry.OpenSubKey(versionInfo);
                    // Version subkeys with no default value are skipped, because that value
                    // supplies the library's display name.
                    if ((string)GetDefaultValue(versionRegistryKey) != null)
                    {
                        TypeLibraryInformation info = CreateTypeLibraryInformation(typeLibIdentifier, versionInfo, versionRegistryKey);
                        libraryInformation.Add(info);
                    }
                }
            }

            return libraryInformation;
        }

        private static TypeLibraryInformation CreateTypeLibraryInformation(Guid typeLibId, string versionInfo, RegistryKey versionRegistryKey)
        {
            // Expects a name of the form major.minor, with both parts in hex; for example, "1.a"
            // gives major 1 and minor 10.
            string[] versionNumbers = versionInfo.Split('.');
            int majorVersion = int.Parse(versionNumbers[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            int minorVersion = int.Parse(versionNumbers[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            string filePath = GetVersionKeyInfo(versionRegistryKey);
            // The display name is the default value, then the localized separator text, then the
            // raw version key name, so a hex minor such as "a" appears as written.
            string typeLibraryName = (string)GetDefaultValue(versionRegistryKey) + LocalizedStrings.AutomationLibraryVersion + versionInfo;
            return new TypeLibraryInformation(typeLibId, majorVersion, minorVersion, typeLibraryName, filePath);
        }

        private static string GetVersionKeyInfo(RegistryKey versionRegistryKey)
        {
            if (versionRegistryKey != null)
            {
                // Only the low 16 bits of the LCID are kept, and those form the decimal subkey
                // name; for example, 1033 looks up the "1033" subkey.
                ushort defaultLanguageId = (ushort)NativeMethods.GetSystemDefaultLCID();
                RegistryKey languageIdRegistryKey = versionRegistryKey.OpenSubKey(defaultLanguageId.ToString(CultureInfo.InvariantCulture));
                if (languageIdRegistryKey == null)
                {
                    string primaryLanguageId = GetPrimaryLanguageId(defaultLanguageId);

                    languageIdRegistryKey = versionRegistryKey.OpenSubKey(primaryLanguageId);
                    if (languageIdRegistryKey == null)
                    {
                        languageIdRegistryKey = versionRegistryKey.OpenSubKey(LanguageNeutralId);
                        if (languageIdRegistryKey == null)
                        {
                            // English ("9") is tried only when the primary language is not already
                            // 9, because in that case the same key was already tried above.
                            languageIdRegistryKey = GetPrimaryLanguageId(defaultLanguageId) != LanguageEnglishId ? versionRegistryKey.OpenSubKey(LanguageEnglishId) : null;

                            //This is for terrible TypeLibraries on the machine that actually do not have a language Id.
                            //This could be caused by data being present on the registry branch corrupted
                            //Example:  1.1\0\FLAG, but this describes the LanguageId as 0 (LCID)
                            if (languageIdRegistryKey == null)
                            {
                                // Every subkey other than FLAGS and HELPDIR overwrites the
                                // previous choice, so the last one enumerated wins. The name
                                // comparison is case-sensitive.
                                foreach (string res in versionRegistryKey.GetSubKeyNames())
                                {
                                    if (!res.Equals(FlagsName) && !res.Equals(HelpDirName))
                                    {
                                        languageIdRegistryKey = versionRegistryKey.OpenSubKey(res);
                                    }
                                }
                            }
                        }
                    }
                }

                // Receives null when no language subkey was found, and then yields a null path.
                return GetSystemPathInfo(languageIdRegistryKey);
            }

            return null;
        }

        private static string GetPrimaryLanguageId(ushort defaultLanguageId)
        {
            // Masks the LCID to its low 10 bits (the primary language); for example, 1033 is
            // 0x0409, and 0x0409 & 0x3ff = 9, giving "9".
            return ((ushort)(defaultLanguageId & 0x3ff)).ToString(CultureInfo.InvariantCulture);
        }

        private static string GetSystemPathInfo(RegistryKey languageIdRegistryKey)
        {
            if (languageIdRegistryKey != null)
            {
                foreach (string path in _pathsList)
                {
                    // The first platform subkey that exists decides the result; later entries are
                    // not consulted.
                    RegistryKey pathRegistryKey = languageIdRegistryKey.OpenSubKey(path);
                    if (pathRegistryKey != null)
                    {
                        object filePath = GetDefaultValue(pathRegistryKey);
                        if (filePath == null)
                        {
                            // A platform subkey without a default value throws instead of falling
                            // through to the next platform.
                            throw new System.ArgumentException("Type Library Not Found Error");
                        }
                        return (string)filePath;
                    }
                }
            }

            return null;
        }

        private static object GetDefaultValue(RegistryKey registryKey)
        {
            // A null name reads the key's unnamed default value; GetValue returns null when that
            // value is not set.
            return registryKey.GetValue(null);
        }
        #endregion
    }
}
