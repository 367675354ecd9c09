// Stand-in for the host framework's stock property serializers (NationalInstruments.SourceModel.Persistence).
using System.Xml;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>Serializers for the property types the plug-in persists.</summary>
    public static class PropertySerializers
    {
        /// <summary>xs:boolean text ("true", "false", "1", "0"); other text throws FormatException.</summary>
        public static readonly PropertySerializer BooleanSerializer =
            new PropertySerializer(v => XmlConvert.ToString((bool)v), t => XmlConvert.ToBoolean(t.Trim().ToLowerInvariant()));
    }
}
