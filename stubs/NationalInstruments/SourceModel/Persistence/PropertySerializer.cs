// Stand-in for the host framework's property serializer (NationalInstruments.SourceModel.Persistence).
using System;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>Turns a property value into its XML text and back.</summary>
    public sealed class PropertySerializer
    {
        private readonly Func<string, object> _deserialize;

        public PropertySerializer(Func<object, string> serialize, Func<string, object> deserialize)
        {
            _deserialize = deserialize;
        }

        public object Deserialize(string text) => _deserialize(text);
    }
}
