// Stand-in for the host framework's further NIType queries and builders that the DFIR serializer uses:
// names, members, attributed types, declaring types, return types and default values. What the
// stand-in NIType has no place for is kept in attributes of the type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public static class NITypeQueryExtensions
    {
        public const string DeclaringTypeAttributeName = "NI.DeclaringType";
        public const string ReturnTypeAttributeName = "NI.ReturnType";
        public const string InterfacesAttributeName = "NI.Interfaces";
        public const string ConstantAttributeName = "NI.Constant";
        public const string GObjectClassName = "GObject";

        /// <summary>The members (fields) of a cluster or class.</summary>
        public static IList<NIType> GetMembers(this NIType type) => type.GetFields().ToList();

        /// <summary>A one-dimensional array of the type.</summary>
        public static NIType MakeArray(this NIType element) => element.MakeArray(1);

        public static bool IsDigitalTable(this NIType type) => type.IsTypedef() && type.GetName() == "DigitalTable";

        public static bool IsDigitalWaveform(this NIType type) => type.IsWaveform() && type.GetName().Contains("Digital");

        /// <summary>Whether the class is the GObject class or derives from it.</summary>
        public static bool IsOrDerivesFromGObject(this NIType type)
        {
            for (var current = type; current.IsClass(); current = current.GetBaseType())
            {
                if (current.GetName() == GObjectClassName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Whether a native method parameter is passed as a constant (the callee does not change it).</summary>
        public static bool IsConstant(this NIType type) => type.GetAttributeValue(ConstantAttributeName).Value as bool? ?? false;

        /// <summary>Whether the type carries attributes.</summary>
        public static bool IsAttributed(this NIType type) => type.Data.Attributes.Length != 0;

        /// <summary>The type without its attributes.</summary>
        public static NIType GetAttributedType(this NIType type) => type.With(d => d.Attributes = new KeyValuePair<string, object>[0]);

        /// <summary>A builder adding attributes to the type.</summary>
        public static NIAttributedTypeBuilder DefineAttributed(this NIType type) => new NIAttributedTypeBuilder(type);

        /// <summary>A builder of a class made from the type.</summary>
        public static NIAttributedTypeBuilder DefineClassFromExisting(this NIType type) => new NIAttributedTypeBuilder(type);

        /// <summary>A builder of a cluster with the fields of the cluster <paramref name="type"/>, which may be renamed before the new type is made.</summary>
        public static NIClusterBuilder DefineClusterFromExisting(this NIType type)
        {
            var builder = PFTypes.Factory.DefineCluster();
            foreach (var field in type.GetFields())
            {
                builder.DefineField(field.GetDataType(), field.GetName());
            }
            return builder;
        }

        /// <summary>The class a method belongs to, or unset.</summary>
        public static NIType GetDeclaringType(this NIType type) => type.GetAttributeValue(DeclaringTypeAttributeName).Value as NIType? ?? NIType.Unset;

        /// <summary>The return type of a function, or void.</summary>
        public static NIType GetReturnType(this NIType type) => type.GetAttributeValue(ReturnTypeAttributeName).Value as NIType? ?? PFTypes.Void;

        /// <summary>The interfaces a refnum class exposes.</summary>
        public static IEnumerable<NIType> GetInterfaces(this NIType type) => type.GetAttributeValue(InterfacesAttributeName).Value as NIType[] ?? new NIType[0];

        /// <summary>The default value, with fixed-size arrays filled with their elements' defaults.</summary>
        public static object CreateDefaultValueAllocatingArrays(this NIType type)
        {
            if (!type.IsFixedSizeArray())
            {
                return DataServices.CreateDefaultValue(type);
            }
            var elements = (Array)DataServices.CreateDefaultValue(type);
            for (int i = 0; i < elements.Length; i++)
            {
                elements.SetValue(type.GetElementType().CreateDefaultValueAllocatingArrays(), i);
            }
            return elements;
        }
    }
}
