// Stand-in for the host framework's queries on kinds of type the targets check (analog waveforms, extended
// precision, classes or GObject, generic types, refnum or tag).
using System;

namespace NationalInstruments.DataTypes
{
    public static class NITypeCategoryExtensions
    {
        public static bool IsExtended(this NIType type) => type.Kind == NITypeKind.Extended || type.Kind == NITypeKind.ComplexExtended;

        /// <summary>A waveform of analog values: a waveform typedef that is not digital.</summary>
        public static bool IsAnalogWaveform(this NIType type) => type.IsWaveform() && !type.IsDigitalWaveform();

        public static bool IsUserDefinedClassOrGObject(this NIType type) => type.IsUserDefinedClass() || (type.IsClass() && type.GetName() == NITypeQueryExtensions.GObjectClassName);

        /// <summary>A type that still has type parameters to fill (marked "Generic").</summary>
        public static bool IsGeneric(this NIType type) => type.GetAttributeValue("Generic").Value as bool? ?? false;

        /// <summary>Whether a refnum class is a refnum, a tag or a tag refnum.</summary>
        public static RefnumOrTag GetRefnumOrTag(this NIType type) => (RefnumOrTag)type.GetAttributeValue(RefnumAttributes.RefnumAttributeName).Value;
    }
}
