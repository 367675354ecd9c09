// Stand-in for the host framework's ITargetTypeSerializer: a target's own string forms of types and values.
namespace NationalInstruments.DataTypes
{
    /// <summary>Turns types and values into a target's runtime strings and back.</summary>
    public interface ITargetTypeSerializer
    {
        /// <summary>The target's string form of <paramref name="type"/>, named <paramref name="topLevelTypeName"/>.</summary>
        string CreateRuntimeTypeString(NIType type, string topLevelTypeName);

        /// <summary>The target's string form of <paramref name="value"/>, a value of <paramref name="type"/>.</summary>
        string CreateRuntimeValueString(NIType type, object value);

        /// <summary>The managed value that a type string and a value string of the target describe.</summary>
        object UnflattenToManagedData(string flattenedType, string flattenedValue);
    }
}
