// Stand-in for the host framework's mapping of types to the CLR types their values have at run time.
using System;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.DataValues
{
    public static class RuntimeTypeExtensions
    {
        /// <summary>The CLR type of values of <paramref name="type"/>.</summary>
        public static Type NITypeToRuntimeType(this NIType type)
        {
            if (type.IsTypedef())
            {
                return type.GetUnderlyingType().NITypeToRuntimeType();
            }
            switch (type.Kind)
            {
                case NITypeKind.Boolean: return typeof(bool);
                case NITypeKind.Int8: return typeof(sbyte);
                case NITypeKind.Int16: return typeof(short);
                case NITypeKind.Int32: return typeof(int);
                case NITypeKind.Int64: return typeof(long);
                case NITypeKind.UInt8: return typeof(byte);
                case NITypeKind.UInt16: return typeof(ushort);
                case NITypeKind.UInt32: return typeof(uint);
                case NITypeKind.UInt64: return typeof(ulong);
                case NITypeKind.IntPtr: return typeof(IntPtr);
                case NITypeKind.UIntPtr: return typeof(UIntPtr);
                case NITypeKind.Single: return typeof(float);
                case NITypeKind.Double: return typeof(double);
                case NITypeKind.Extended:
                case NITypeKind.FixedPoint: return typeof(Number);
                case NITypeKind.ComplexSingle:
                case NITypeKind.ComplexDouble:
                case NITypeKind.ComplexExtended:
                case NITypeKind.ComplexFixedPoint: return typeof(ComplexNumber);
                case NITypeKind.String:
                case NITypeKind.Path: return typeof(string);
                case NITypeKind.Timestamp: return typeof(PrecisionDateTime);
                case NITypeKind.Variant: return typeof(NIVariant);
                case NITypeKind.Cluster: return typeof(ICluster);
                case NITypeKind.Refnum: return typeof(Refnum);
                case NITypeKind.Enum: return type.Data.Inner.IsUnset() ? typeof(ushort) : type.Data.Inner.NITypeToRuntimeType();
                case NITypeKind.Array:
                    var element = type.GetElementType().NITypeToRuntimeType();
                    return type.GetRank() == 1 ? element.MakeArrayType() : element.MakeArrayType(type.GetRank());
                default: return typeof(object);
            }
        }
    }
}
