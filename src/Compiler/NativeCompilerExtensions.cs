using NationalInstruments.DataTypes;
using NationalInstruments.Linking;
using NationalInstruments.Dfir;
using System;
using NationalInstruments.Common;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Compiler;


namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Class that aims to provide useful methods to various PCode compiler classes.
    /// </summary>
    public static class NativeCompilerExtensions
    {
        /// <summary>
        /// Flattens the source model id info to a string.  This avoids integer overflow for the source model id and returns the name, if there
        /// is no source model id.
        /// </summary>
        /// <param name="info">The qualified name to flatten.</param>
        /// <returns>String representation.</returns>
        public static string FlattenSourceModelIdInfo(ExtendedQualifiedName info)
        {
            // Joins with backslashes: name "Foo", id 42, no subpart gives "Foo\42"; with subpart
            // "S" it gives "Foo\42\S". An empty or null subpart adds no trailing separator.
            return info.Name + @"\" + info.SourceModelId 
                + (string.IsNullOrEmpty(info.SubpartId) ? string.Empty : @"\" + info.SubpartId);
        }
    }
}
