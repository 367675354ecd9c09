using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core.IO;
using NationalInstruments.MocCommon.Components.Compiler;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// FileBuilder to generate application .ini file relative to build output folder
    /// </summary>
    public sealed class ApplicationConfigurationFileBuilder : FileBuilder
    {
        private readonly IReadOnlyCollection<IniSection> _iniSections;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iniRelativeFilePath">Relative path of .ini to build output folder</param>
        /// <param name="iniSections">Collection of .ini sections to write</param>
        public ApplicationConfigurationFileBuilder(string iniRelativeFilePath, IEnumerable<IniSection> iniSections)
        {
            Verifier.VerifyArgumentIsNotNull(iniRelativeFilePath, nameof(iniRelativeFilePath));
            Verifier.VerifyArgumentIsNotNull(iniSections, "iniSettings");

            // Collects only section names; the names are compared as given, without decamelizing.
            var sectionNames = iniSections.Select(iniSection => iniSection.Name);
            // Duplicate section names are rejected because sections are written one after another
            // and a repeated section could override earlier settings.
            if (iniSections.Count() != sectionNames.Distinct().Count())
            {
                // In order to support duplicate sections we would have to go through all previously written settings to see if any of the new settings will overwrite an old one
                // If we need this functionality in the future, simple do a pass at the end of the initial constructor to merge any multiple sections.
                throw new ArgumentException("Multiple sections with the same name not supported. Merge them into one.");
            }

            OutputRelativeFilePath = iniRelativeFilePath;
            // Snapshot taken so later changes to the caller's sequence do not change the output
            // file.
            _iniSections = iniSections.ToList();
        }

        /// <inheritdoc/>
        public override string OutputRelativeFilePath {get;}

        /// <inheritdoc/>
        protected override async Task BuildInternalAsync(string outputFolderPath, CompileCancellationToken cancellationToken)
        {
            Verifier.VerifyArgumentIsNotNull(cancellationToken, nameof(cancellationToken));
            cancellationToken.ThrowIfCanceled();                

            var outputPath = LongPath.Combine(outputFolderPath, this.OutputRelativeFilePath);            

            // CreateText overwrites any existing file, so the .ini holds only these sections.
            using (StreamWriter iniFileWriter = LongPathFile.CreateText(outputPath))
            {
                foreach (var section in _iniSections)
                {
                    // Cancellation is checked before each section and setting, so a cancelled
                    // build can leave a partial file behind.
                    cancellationToken.ThrowIfCanceled();

                    await iniFileWriter.WriteLineAsync(string.Format(CultureInfo.InvariantCulture, "[{0}]", section.Name));
                    foreach (KeyValuePair<string, string> setting in section.Settings)
                    {
                        cancellationToken.ThrowIfCanceled();
                        // Keys and values are written without escaping; an '=' or newline in them
                        // ends up in the file as is.
                        await iniFileWriter.WriteLineAsync(string.Format(CultureInfo.InvariantCulture, "{0}={1}", setting.Key, setting.Value));
                    }
                }
            }
        }
    }
}
