// Stand-in for the host framework's queries on kinds of type the targets check (waveforms, digital tables,
// events, extended precision, generic types). Waveforms and digital data are typedefs known by name.
using System;

namespace NationalInstruments.DataTypes
{
    public static class NITypeCategoryExtensions
    {
        public static bool IsExtended(this NIType type) => type.Kind == NITypeKind.Extended || type.Kind == NITypeKind.ComplexExtended;

        public static bool IsDigitalWaveform(this NIType type) => type.IsTypedef() && type.GetName() == "DigitalWaveform";

        public static bool IsDigitalTable(this NIType type) => type.IsTypedef() && type.GetName() == "DigitalTable";

        /// <summary>A waveform of analog values: a waveform typedef that is not digital.</summary>
        public static bool IsAnalogWaveform(this NIType type) => type.IsWaveform() && !type.IsDigitalWaveform();

        /// <summary>An event refnum.</summary>
        public static bool IsEvent(this NIType type) => type.IsRefnum() && type.GetName() == "Event";

        public static bool IsUserDefinedClassOrGObject(this NIType type) => type.IsUserDefinedClass() || (type.IsClass() && type.GetName() == "GObject");

        /// <summary>A type that still has type parameters to fill (marked "Generic").</summary>
        public static bool IsGeneric(this NIType type) => type.GetAttributeValue("Generic") as bool? ?? false;

        /// <summary>A refnum to an ActiveX object (marked "ActiveXRefnum").</summary>
        public static bool IsActiveXRefnum(this NIType type) => type.IsRefnum() && (type.GetAttributeValue("ActiveXRefnum") as bool? ?? false);

        /// <summary>A refnum to a .NET object (marked "DotNetRefnum").</summary>
        public static bool IsDotNetRefnum(this NIType type) => type.IsRefnum() && (type.GetAttributeValue("DotNetRefnum") as bool? ?? false);

        /// <summary>Whether a method type lacks a model of computation compiler (is not marked "MocCompiler").</summary>
        public static bool DoesNotImplementMocCompilerAttribute(this NIType type) => type.GetAttributeValue("MocCompiler") == null;
    }
}
