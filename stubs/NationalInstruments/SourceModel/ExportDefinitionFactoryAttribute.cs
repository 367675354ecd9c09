// Stand-in for the host framework's definition factory marker (NationalInstruments.SourceModel).
using System;

namespace NationalInstruments.SourceModel
{
    /// <summary>Marks a static method that creates the definition of one name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ExportDefinitionFactoryAttribute : Attribute
    {
        public ExportDefinitionFactoryAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
