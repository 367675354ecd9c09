// Stand-in for the host framework's DataTypesetMetadata: MEF metadata naming the file typeset a data IO provider serves.
using System;
using System.ComponentModel.Composition;

namespace NationalInstruments.DataManagement.IO
{
    /// <summary>
    /// Metadata of an <see cref="IDataIOProvider"/> export: the typeset (file format) it serves and
    /// its weight; the host takes the heaviest provider of a typeset.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DataTypesetMetadataAttribute : Attribute
    {
        public string Typeset { get; set; }

        public double Weight { get; set; }
    }
}
