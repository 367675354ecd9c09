// Stand-in for the host framework's value helpers of its data management layer: the type of a managed value.
using System;
using System.Collections.Generic;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.DataManagement.SourceModel
{
    /// <summary>Relates managed values (bool, numbers, strings, time stamps and arrays of them) to types.</summary>
    public static class DataValueExtensions
    {
        private static readonly Dictionary<Type, NIType> _types = new Dictionary<Type, NIType>
        {
            { typeof(bool), PFTypes.Boolean },
            { typeof(sbyte), PFTypes.Int8 },
            { typeof(short), PFTypes.Int16 },
            { typeof(int), PFTypes.Int32 },
            { typeof(long), PFTypes.Int64 },
            { typeof(byte), PFTypes.UInt8 },
            { typeof(ushort), PFTypes.UInt16 },
            { typeof(uint), PFTypes.UInt32 },
            { typeof(ulong), PFTypes.UInt64 },
            { typeof(float), PFTypes.Single },
            { typeof(double), PFTypes.Double },
            { typeof(string), PFTypes.String },
            { typeof(PrecisionDateTime), PFTypes.Timestamp },
            { typeof(DateTime), PFTypes.Timestamp },
        };

        /// <summary>The type of a managed value; throws for a value of no known type.</summary>
        public static NIType GetNIType(this object value)
        {
            var type = value == null ? null : TypeOf(value.GetType());
            return type ?? throw new ArgumentException($"No type is known for a value of {value?.GetType().ToString() ?? "null"}.", nameof(value));
        }

        /// <summary>True when <paramref name="value"/> is a value of <paramref name="type"/> (typedef names aside).</summary>
        public static bool IsValueForNIType(this object value, NIType type)
        {
            var valueType = value == null ? null : TypeOf(value.GetType());
            return valueType != null && valueType.Value.Equals(type.RemoveAllNonEncapsulatedTypeDefinitions());
        }

        private static NIType? TypeOf(Type clrType)
        {
            if (clrType.IsArray)
            {
                return TypeOf(clrType.GetElementType())?.MakeArray(clrType.GetArrayRank());
            }
            return _types.TryGetValue(clrType, out var type) ? type : (NIType?)null;
        }
    }
}
