// Stand-in for the runtime engine: the type flattener (flat types, typed variants, data unflattened by a type).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// Flattener exports. A flat type is "NTT1" and the type text in UTF-8. A flat typed variant is
    /// "NTV1", the int32 major application version, the int32 length and UTF-8 of the type text,
    /// then the type's default value in the engine's flat form. Flat results are handed out as
    /// engine handles, which the caller frees.
    /// </summary>
    public sealed partial class NativeEngine
    {
        private static readonly byte[] FlatTypeMagic = Encoding.ASCII.GetBytes("NTT1");
        private static readonly byte[] FlatVariantMagic = Encoding.ASCII.GetBytes("NTV1");

        /// <summary>
        /// A new type description from a type written as JSON (a string literal holding type text, or
        /// the type text itself), named <paramref name="topLevelTypeName"/> unless that is empty or the type is a
        /// refnum (which keeps its own name).
        /// Text that is no type gives the null type.
        /// </summary>
        public TdrPointer NCGCreateTypeFromJsonFlatTDR(string typeJson, string topLevelTypeName)
        {
            try
            {
                var json = EngineJson.Parse(typeJson);
                var type = (Dictionary<string, object>)(json is string text ? EngineJson.Parse(text) : json);
                if (!string.IsNullOrEmpty(topLevelTypeName) && (string)type["kind"] != "Refnum")
                {
                    type["name"] = topLevelTypeName;
                }
                return NewType(EngineJson.Write(type));
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is KeyNotFoundException
                || e is ArgumentException || e is NullReferenceException)
            {
                return TdrPointer.NullTdr;
            }
        }

        public MgErr NCGFlattenType(TdrPointer tdr, out IntPtr flattenedType)
        {
            flattenedType = NewHandle(FlatTypeMagic.Concat(Encoding.UTF8.GetBytes(FindType(tdr).Text)).ToArray());
            return MgErr.NoError;
        }

        public MgErr NCGUnflattenType(IntPtr flattenedType, int length, out TdrPointer tdr)
        {
            tdr = TdrPointer.NullTdr;
            byte[] bytes = new byte[length];
            Marshal.Copy(flattenedType, bytes, 0, length);
            if (length < FlatTypeMagic.Length || !bytes.Take(FlatTypeMagic.Length).SequenceEqual(FlatTypeMagic))
            {
                return MgErr.MgArgErr;
            }
            return TryNewType(Encoding.UTF8.GetString(bytes, FlatTypeMagic.Length, length - FlatTypeMagic.Length), out tdr);
        }

        public MgErr NCGFlattenTypeAsVariant(TdrPointer tdr, int majorApplicationVersion, out IntPtr flattenedVariant)
        {
            var type = FindType(tdr);
            var stream = new MemoryStream();
            IntPtr defaultData = DSNewPClr(new UIntPtr((ulong)type.Size));
            using (var writer = new BinaryWriter(stream))
            {
                byte[] text = Encoding.UTF8.GetBytes(type.Text);
                writer.Write(FlatVariantMagic);
                writer.Write(majorApplicationVersion);
                writer.Write(text.Length);
                writer.Write(text);
                type.Flatten(defaultData, writer);
            }
            DSDisposePointer(defaultData);
            flattenedVariant = NewHandle(stream.ToArray());
            return MgErr.NoError;
        }

        public MgErr NCGGetTypeFromFlattenedVariant(IntPtr flattenedVariant, int length, out TdrPointer tdr)
        {
            tdr = TdrPointer.NullTdr;
            byte[] bytes = new byte[length];
            Marshal.Copy(flattenedVariant, bytes, 0, length);
            if (length < 12 || !bytes.Take(FlatVariantMagic.Length).SequenceEqual(FlatVariantMagic))
            {
                return MgErr.MgArgErr;
            }
            int textLength = BitConverter.ToInt32(bytes, 8);
            if (textLength < 0 || textLength > length - 12)
            {
                return MgErr.MgArgErr;
            }
            return TryNewType(Encoding.UTF8.GetString(bytes, 12, textLength), out tdr);
        }

        /// <summary>A new data buffer of the type, holding its default value (free it with NCGFreeTdrDataBuffer).</summary>
        public MgErr NCGAllocateTdrDataBuffer(TdrPointer tdr, out IntPtr buffer)
        {
            buffer = DSNewPClr(new UIntPtr((ulong)FindType(tdr).Size));
            return MgErr.NoError;
        }

        /// <summary>
        /// Reads data of the type from its flat form (<paramref name="length"/> bytes at
        /// <paramref name="flattenedData"/>, from <paramref name="offset"/>) into <paramref name="data"/>,
        /// which holds the default value; too few bytes for the type is an error.
        /// </summary>
        public MgErr NCGUnflattenTdrData(IntPtr flattenedData, int length, int offset, TdrPointer tdr, IntPtr data)
        {
            var type = FindType(tdr);
            if (offset < 0 || offset > length)
            {
                return MgErr.MgArgErr;
            }
            byte[] bytes = new byte[length - offset];
            Marshal.Copy(flattenedData + offset, bytes, 0, bytes.Length);
            try
            {
                using (var reader = new BinaryReader(new CheckedStream(bytes)))
                {
                    type.Unflatten(reader, data, this);
                }
            }
            catch (EndOfStreamException)
            {
                type.Release(data, this);
                return MgErr.MgArgErr;
            }
            return MgErr.NoError;
        }

        private MgErr TryNewType(string typeText, out TdrPointer tdr)
        {
            tdr = TdrPointer.NullTdr;
            try
            {
                tdr = NewType(typeText);
                return MgErr.NoError;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is KeyNotFoundException)
            {
                return MgErr.MgArgErr;
            }
        }

        /// <summary>A stream over bytes that throws when a read asks for more than is left.</summary>
        private sealed class CheckedStream : MemoryStream
        {
            public CheckedStream(byte[] bytes)
                : base(bytes)
            {
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (count > Length - Position)
                {
                    throw new EndOfStreamException();
                }
                return base.Read(buffer, offset, count);
            }
        }
    }
}
