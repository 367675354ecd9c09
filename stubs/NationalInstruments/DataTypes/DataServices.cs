// Stand-in for the host framework's DataServices: default values and value conversion to a type.
using System;
using System.Linq;
using NationalInstruments.DataValues;

namespace NationalInstruments.DataTypes
{
    public static class DataServices
    {
        /// <summary>An error cluster value (status, code, source).</summary>
        public static ICluster CreateErrorCluster(bool status, int code, string source) =>
            new DynamicCluster(new[] { "status", "code", "source" }, new object[] { status, code, source });

        /// <summary>
        /// The default value of a type: false, a zero of the CLR numeric type, a zero <see cref="Number"/>
        /// for fixed-point, "" for strings, a <see cref="DynamicCluster"/> of defaults, an empty array (of the type's rank).
        /// </summary>
        public static object CreateDefaultValue(NIType type)
        {
            switch (type.Kind)
            {
                case NITypeKind.Boolean: return false;
                case NITypeKind.String:
                case NITypeKind.Path: return string.Empty;
                case NITypeKind.Timestamp: return new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                case NITypeKind.FixedPoint:
                case NITypeKind.ComplexFixedPoint: return new Number(0);
                case NITypeKind.Cluster:
                    return new DynamicCluster(type.GetFields().Select(f => f.GetName()), type.GetFields().Select(f => CreateDefaultValue(f.GetDataType())));
                case NITypeKind.Array:
                    return type.IsFixedSizeArray() ? Array.CreateInstance(typeof(object), Math.Max(0, FirstSize(type)))
                        : Array.CreateInstance(typeof(object), new int[Math.Max(1, type.GetRank())]);
                case NITypeKind.Enum: return ConvertData(0, type.GetDataType().Data.Inner);
                default:
                    return type.IsNumeric() ? ConvertData(0, type) : null;
            }
        }

        private static int FirstSize(NIType type) => type.Data.FixedSizes[0];

        /// <summary>
        /// Throws <see cref="ArgumentException"/> when <paramref name="value"/> is not a value of
        /// <paramref name="type"/>: null only for types without a default value, a bool for Booleans, a
        /// string for strings and paths, a number (a complex number for complex types) for numerics, a cluster for clusters, an array for arrays.
        /// </summary>
        public static void VerifyValueForNIType(object value, NIType type)
        {
            var dataType = type.IsTypedef() || type.IsEnumeration() ? type.GetDataType() : type;
            bool fits;
            switch (dataType.Kind)
            {
                case NITypeKind.Boolean: fits = value is bool; break;
                case NITypeKind.String:
                case NITypeKind.Path: fits = value is string; break;
                case NITypeKind.Cluster: fits = value is ICluster; break;
                case NITypeKind.Array: fits = value is Array; break;
                case NITypeKind.Timestamp: fits = value is DateTime || value is Core.PrecisionDateTime; break;
                default:
                    fits = dataType.IsNumeric() ? value is Number || value is ComplexNumber || (value is IConvertible && !(value is string) && !(value is bool)) : value != null || CreateDefaultValue(type) == null;
                    break;
            }
            if (!fits)
            {
                throw new ArgumentException(string.Format("The value {0} is not a value of {1}.", value ?? "null", type));
            }
        }

        /// <summary>
        /// Converts a value to the CLR form of <paramref name="type"/>: integers and floating point to
        /// their CLR type, fixed-point to a <see cref="Number"/> rounded to the type's step and kept in its range.
        /// </summary>
        public static object ConvertData(object value, NIType type)
        {
            if (value is Number number)
            {
                value = number.Value;
            }
            switch (type.Kind)
            {
                case NITypeKind.Boolean: return Convert.ToBoolean(value);
                case NITypeKind.Int8: return Convert.ToSByte(value);
                case NITypeKind.Int16: return Convert.ToInt16(value);
                case NITypeKind.Int32: return Convert.ToInt32(value);
                case NITypeKind.Int64: return Convert.ToInt64(value);
                case NITypeKind.UInt8: return Convert.ToByte(value);
                case NITypeKind.UInt16: return Convert.ToUInt16(value);
                case NITypeKind.UInt32: return Convert.ToUInt32(value);
                case NITypeKind.UInt64: return Convert.ToUInt64(value);
                case NITypeKind.Single: return Convert.ToSingle(value);
                case NITypeKind.Double: return Convert.ToDouble(value);
                case NITypeKind.String: return Convert.ToString(value);
                case NITypeKind.FixedPoint:
                case NITypeKind.ComplexFixedPoint:
                    double delta = type.Delta();
                    double quantized = Math.Round(Convert.ToDouble(value) / delta) * delta;
                    return new Number(Math.Max(type.RangeMin(), Math.Min(type.RangeMax(), quantized)));
                default:
                    return value;
            }
        }
    }
}
