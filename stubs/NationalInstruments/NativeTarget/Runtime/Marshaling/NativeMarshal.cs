// Stand-in for the runtime engine's managed side: moves values between managed objects and engine data.
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.NativeTarget.Runtime.Engine;

namespace NationalInstruments.NativeTarget.Runtime.Marshaling
{
    /// <summary>
    /// Writes managed values into engine data and reads them back, by the layout of the engine's
    /// type description (see <see cref="EngineType"/>). Managed forms: bool, the integer types,
    /// float, double, string (strings and paths), <see cref="PrecisionDateTime"/> (a DateTime is
    /// taken too), arrays (of the element's managed type), <see cref="ICluster"/> for clusters,
    /// double for fixed-point, <see cref="ComplexNumber"/> for complex numbers, the underlying integer for enums, <see cref="NIVariant"/> for variants, null for a class's default object.
    /// </summary>
    public class NativeMarshal
    {
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public NativeMarshal(NativeDataLibrary interopLibrary, IJsonTypeSerialization serializer)
            : this(interopLibrary, serializer, NativeLVContext.NullContext)
        {
        }

        public NativeMarshal(NativeDataLibrary interopLibrary, IJsonTypeSerialization serializer, NativeLVContext context)
        {
            InteropLibrary = interopLibrary;
            Serializer = serializer ?? JsonTypeSerialization.Default;
            Context = context;
        }

        /// <summary>The engine library whose memory functions this marshaler uses.</summary>
        public NativeDataLibrary InteropLibrary { get; }

        public IJsonTypeSerialization Serializer { get; }

        /// <summary>The engine context values are marshaled for.</summary>
        public NativeLVContext Context { get; }

        private NativeEngine Engine => InteropLibrary.NativeInstance.Engine;

        /// <summary>The NIType an engine type description describes.</summary>
        public NIType GetNIType(NativeDataType nativeDataType) => Serializer.NITypeFromTypeText(Engine.FindType(nativeDataType.TdrPointer).Text);

        public void Write(IntPtr data, NativeDataType type, object value) => Write(data, type.TdrPointer, value);

        /// <summary>Writes <paramref name="value"/> into data (holding the type's default value) at <paramref name="data"/>.</summary>
        public void Write(IntPtr data, TdrPointer tdr, object value) => Write(data, Engine.FindType(tdr), value);

        /// <summary>A new zeroed data buffer of the type holding <paramref name="value"/> (freed with NCGFreeTdrDataBuffer).</summary>
        public IntPtr WriteIntoNativeHandle(NativeDataType type, object value)
        {
            var engineType = Engine.FindType(type.TdrPointer);
            IntPtr data = InteropLibrary.DSNewPClr((UIntPtr)(uint)engineType.Size);
            Write(data, engineType, value);
            return data;
        }

        public object Read(IntPtr data, NativeDataType type) => Read(data, type.TdrPointer);

        /// <summary>Reads the value of the data at <paramref name="data"/>.</summary>
        public object Read(IntPtr data, TdrPointer tdr) => Read(data, Engine.FindType(tdr));

        private void Write(IntPtr data, EngineType type, object value)
        {
            if (value is DataValues.Number number)
            {
                value = number.Value;
            }
            switch (type.Kind)
            {
                case "Void": return;
                case "Class" when value == null: return; // the class's default object, a zero pointer
                case "Boolean": Marshal.WriteByte(data, Convert.ToBoolean(value) ? (byte)1 : (byte)0); return;
                case "Int8": Marshal.WriteByte(data, unchecked((byte)Convert.ToSByte(value))); return;
                case "UInt8": Marshal.WriteByte(data, Convert.ToByte(value)); return;
                case "Int16": Marshal.WriteInt16(data, Convert.ToInt16(value)); return;
                case "UInt16": Marshal.WriteInt16(data, unchecked((short)Convert.ToUInt16(value))); return;
                case "Int32": Marshal.WriteInt32(data, Convert.ToInt32(value)); return;
                case "UInt32": case "Refnum": case "Occurrence": Marshal.WriteInt32(data, unchecked((int)Convert.ToUInt32(value))); return;
                case "Int64": Marshal.WriteInt64(data, Convert.ToInt64(value)); return;
                case "UInt64": Marshal.WriteInt64(data, unchecked((long)Convert.ToUInt64(value))); return;
                case "Single": Marshal.Copy(new[] { Convert.ToSingle(value) }, 0, data, 1); return;
                case "Double": case "Extended": Marshal.Copy(new[] { Convert.ToDouble(value) }, 0, data, 1); return;
                case "Enum": Write(data, type.Underlying, value is string name ? Array.IndexOf(type.EnumNames, name) : value); return;
                case "FixedPoint":
                    Marshal.WriteInt64(data, (long)Math.Round(Convert.ToDouble(value) * Math.Pow(2, type.WordLength - type.IntegerWordLength)));
                    return;
                case "ComplexSingle": case "ComplexDouble": case "ComplexExtended": case "ComplexFixedPoint":
                    // A real number (such as a complex fixed-point type's default zero) is the real part.
                    var complex = value as ComplexNumber ?? new ComplexNumber(Convert.ToDouble(value ?? 0), 0);
                    WritePart(data, type, complex.Real);
                    WritePart(data + type.Size / 2, type, complex.Imaginary);
                    return;
                case "Timestamp":
                    var time = value is DateTime dateTime ? FromDateTime(dateTime) : (PrecisionDateTime)value;
                    Marshal.WriteInt64(data, time.WholeSeconds);
                    Marshal.WriteInt64(data, 8, unchecked((long)time.FractionalSeconds));
                    return;
                case "String":
                case "Path":
                    Marshal.WriteIntPtr(data, Engine.NewStringHandle(value?.ToString()));
                    return;
                case "Array":
                    var array = (Array)value;
                    var sizes = Enumerable.Range(0, type.Rank).Select(array.GetLength).ToArray();
                    IntPtr arrayHandle = type.NewArrayHandle(sizes, Engine);
                    IntPtr elements = Marshal.ReadIntPtr(arrayHandle) + 4 * type.Rank;
                    int index = 0;
                    foreach (object element in array)
                    {
                        Write(elements + index++ * type.Element.Size, type.Element, element);
                    }
                    Marshal.WriteIntPtr(data, arrayHandle);
                    return;
                case "Cluster":
                    var fields = value is ICluster cluster
                        ? Enumerable.Range(0, cluster.Count).Select(i => cluster[i]).ToArray()
                        : ((IEnumerable)value).Cast<object>().ToArray();
                    int offset = 0;
                    for (int i = 0; i < type.Fields.Count; i++)
                    {
                        Write(data + offset, type.Fields[i].Value, fields[i]);
                        offset += type.Fields[i].Value.Size;
                    }
                    return;
                case "Variant":
                    WriteVariant(data, (NIVariant)value);
                    return;
                default:
                    throw new NotSupportedException($"Values of kind {type.Kind} are not marshaled.");
            }
        }

        /// <summary>Writes a variant (null for an empty one) in the engine's variant layout (see <see cref="EngineVariant"/>).</summary>
        private void WriteVariant(IntPtr data, NIVariant variant)
        {
            if (variant == null)
            {
                return;
            }
            string typeText = (string)EngineJson.Parse(Serializer.BasicTypeFromNIType(variant.Type, NativeDataType.RuntimeTypeInfo));
            var type = EngineType.Parse(typeText);
            IntPtr buffer = Engine.DSNewPClr(new UIntPtr((ulong)type.Size));
            try
            {
                Write(buffer, type, variant.Data);
                var stream = new System.IO.MemoryStream();
                using (var writer = new System.IO.BinaryWriter(stream))
                {
                    type.Flatten(buffer, writer);
                }
                Marshal.WriteIntPtr(data, EngineVariant.NewHandle(typeText, stream.ToArray(), Engine));
            }
            finally
            {
                type.Release(buffer, Engine);
                Engine.DSDisposePointer(buffer);
            }
        }

        /// <summary>Reads a variant; null for an empty one.</summary>
        private NIVariant ReadVariant(IntPtr data)
        {
            if (!EngineVariant.Read(data, out var typeText, out var flattenedValue))
            {
                return null;
            }
            var type = EngineType.Parse(typeText);
            IntPtr buffer = Engine.DSNewPClr(new UIntPtr((ulong)type.Size));
            try
            {
                using (var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(flattenedValue)))
                {
                    type.Unflatten(reader, buffer, Engine);
                }
                return new NIVariant(Read(buffer, type), Serializer.NITypeFromTypeText(typeText));
            }
            finally
            {
                type.Release(buffer, Engine);
                Engine.DSDisposePointer(buffer);
            }
        }

        private object Read(IntPtr data, EngineType type)
        {
            switch (type.Kind)
            {
                case "Void": return null;
                case "Boolean": return Marshal.ReadByte(data) != 0;
                case "Int8": return unchecked((sbyte)Marshal.ReadByte(data));
                case "UInt8": return Marshal.ReadByte(data);
                case "Int16": return Marshal.ReadInt16(data);
                case "UInt16": return unchecked((ushort)Marshal.ReadInt16(data));
                case "Int32": return Marshal.ReadInt32(data);
                case "UInt32": case "Refnum": case "Occurrence": return unchecked((uint)Marshal.ReadInt32(data));
                case "Int64": return Marshal.ReadInt64(data);
                case "UInt64": return unchecked((ulong)Marshal.ReadInt64(data));
                case "Single": var single = new float[1]; Marshal.Copy(data, single, 0, 1); return single[0];
                case "Double": case "Extended": var number = new double[1]; Marshal.Copy(data, number, 0, 1); return number[0];
                case "Enum": return Read(data, type.Underlying);
                case "FixedPoint": return Marshal.ReadInt64(data) / Math.Pow(2, type.WordLength - type.IntegerWordLength);
                case "ComplexSingle": case "ComplexDouble": case "ComplexExtended": case "ComplexFixedPoint":
                    return new ComplexNumber(ReadPart(data, type), ReadPart(data + type.Size / 2, type));
                case "Timestamp": return new PrecisionDateTime(Marshal.ReadInt64(data), unchecked((ulong)Marshal.ReadInt64(data, 8)));
                case "String":
                case "Path":
                    IntPtr handle = Marshal.ReadIntPtr(data);
                    if (handle == IntPtr.Zero)
                    {
                        return string.Empty;
                    }
                    IntPtr block = Marshal.ReadIntPtr(handle);
                    return Utf8Marshaler.NativeToString(block + 4, Marshal.ReadInt32(block));
                case "Array":
                    IntPtr arrayHandle = Marshal.ReadIntPtr(data);
                    IntPtr arrayBlock = arrayHandle == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(arrayHandle);
                    var sizes = Enumerable.Range(0, type.Rank).Select(d => arrayBlock == IntPtr.Zero ? 0 : Marshal.ReadInt32(arrayBlock, 4 * d)).ToArray();
                    var result = Array.CreateInstance(ManagedType(type.Element), sizes);
                    var indices = new int[type.Rank];
                    for (int i = 0; i < result.Length; i++)
                    {
                        int rest = i;
                        for (int d = type.Rank - 1; d >= 0; d--)
                        {
                            indices[d] = rest % sizes[d];
                            rest /= sizes[d];
                        }
                        result.SetValue(Read(arrayBlock + 4 * type.Rank + i * type.Element.Size, type.Element), indices);
                    }
                    return result;
                case "Cluster":
                    int offset = 0;
                    var values = new object[type.Fields.Count];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = Read(data + offset, type.Fields[i].Value);
                        offset += type.Fields[i].Value.Size;
                    }
                    return new DynamicCluster(type.Fields.Select(f => f.Key), values);
                case "Variant": return ReadVariant(data);
                default:
                    throw new NotSupportedException($"Values of kind {type.Kind} are not marshaled.");
            }
        }

        /// <summary>Writes one part of a complex number: a single, a double, or a fixed-point number as its scaled integer.</summary>
        private static void WritePart(IntPtr data, EngineType type, double part)
        {
            switch (type.Kind)
            {
                case "ComplexSingle": Marshal.Copy(new[] { (float)part }, 0, data, 1); return;
                case "ComplexFixedPoint": Marshal.WriteInt64(data, (long)Math.Round(part * Math.Pow(2, type.WordLength - type.IntegerWordLength))); return;
                default: Marshal.Copy(new[] { part }, 0, data, 1); return;
            }
        }

        private static double ReadPart(IntPtr data, EngineType type)
        {
            switch (type.Kind)
            {
                case "ComplexSingle": var single = new float[1]; Marshal.Copy(data, single, 0, 1); return single[0];
                case "ComplexFixedPoint": return Marshal.ReadInt64(data) / Math.Pow(2, type.WordLength - type.IntegerWordLength);
                default: var number = new double[1]; Marshal.Copy(data, number, 0, 1); return number[0];
            }
        }

        private static Type ManagedType(EngineType type)
        {
            switch (type.Kind)
            {
                case "Boolean": return typeof(bool);
                case "Int8": return typeof(sbyte);
                case "UInt8": return typeof(byte);
                case "Int16": return typeof(short);
                case "UInt16": return typeof(ushort);
                case "Int32": return typeof(int);
                case "UInt32": case "Refnum": case "Occurrence": return typeof(uint);
                case "Int64": return typeof(long);
                case "UInt64": return typeof(ulong);
                case "Single": return typeof(float);
                case "Double": case "Extended": case "FixedPoint": return typeof(double);
                case "Enum": return ManagedType(type.Underlying);
                case "ComplexSingle": case "ComplexDouble": case "ComplexExtended": case "ComplexFixedPoint": return typeof(ComplexNumber);
                case "Timestamp": return typeof(PrecisionDateTime);
                case "String": case "Path": return typeof(string);
                case "Array": return type.Rank == 1 ? ManagedType(type.Element).MakeArrayType() : ManagedType(type.Element).MakeArrayType(type.Rank);
                case "Cluster": return typeof(ICluster);
                case "Variant": return typeof(NIVariant);
                default: return typeof(object);
            }
        }

        internal static PrecisionDateTime FromDateTime(DateTime dateTime)
        {
            var ticks = (dateTime.ToUniversalTime() - _epoch).Ticks;
            long seconds = ticks / TimeSpan.TicksPerSecond;
            long remainder = ticks % TimeSpan.TicksPerSecond;
            if (remainder < 0)
            {
                seconds--;
                remainder += TimeSpan.TicksPerSecond;
            }
            return new PrecisionDateTime(seconds, (ulong)(remainder * (Math.Pow(2, 64) / TimeSpan.TicksPerSecond)));
        }
    }
}
