// Stand-in for the host framework's PropertyNodeInstance: the type (and mode) a property node works on.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class PropertyNodeInstance
    {
        public PropertyNodeInstance(NIType type, PropertyNodeMode mode)
        {
            Type = type;
            Mode = mode;
        }

        public NIType Type { get; }

        public PropertyNodeMode Mode { get; }
    }
}
