// Stand-in for the host framework's NIVariant: a value together with its type.
using NationalInstruments.DataTypes;

namespace NationalInstruments.DataValues
{
    /// <summary>A value carried with its own type.</summary>
    public sealed class NIVariant
    {
        public NIVariant(object data, NIType type)
        {
            Data = data;
            Type = type;
        }

        /// <summary>The value.</summary>
        public object Data { get; }

        /// <summary>The value's type.</summary>
        public NIType Type { get; }
    }
}
