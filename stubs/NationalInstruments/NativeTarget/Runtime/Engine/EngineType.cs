// Stand-in for the runtime engine: a type description (TDR) and the layout of data of that type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// A type description of the engine, read from the type text the plug-in's type serializer
    /// writes (a JSON object with "kind" and, by kind, "fields", "element", "rank", ...).
    /// Data of the type is packed in engine memory: scalars in place (timestamps as 16 bytes),
    /// strings and paths as handles to an int32 length and UTF-8 bytes, arrays as handles to one
    /// int32 size per dimension and the elements, clusters as their fields in order. A zero handle
    /// is an empty string or array, so zeroed memory is the default value.
    /// </summary>
    public sealed class EngineType
    {
        private EngineType(Dictionary<string, object> json, string text)
        {
            Text = text ?? EngineJson.Write(json);
            Kind = (string)json["kind"];
            Name = json.TryGetValue("name", out var name) ? name as string : null;
            IsTypedef = json.TryGetValue("typedef", out var typedef) && true.Equals(typedef);
            RuntimeName = json.TryGetValue("runtimeName", out var runtimeName) ? runtimeName as string : null;
            Fields = json.TryGetValue("fields", out var fields)
                ? ((List<object>)fields).Cast<Dictionary<string, object>>()
                    .Select(f => new KeyValuePair<string, EngineType>(f["name"] as string, From(f["type"]))).ToList()
                : new List<KeyValuePair<string, EngineType>>();
            Element = json.TryGetValue("element", out var element) && element != null ? From(element) : null;
            Underlying = json.TryGetValue("underlying", out var underlying) && underlying != null ? From(underlying) : null;
            Rank = json.TryGetValue("rank", out var rank) ? Convert.ToInt32(rank) : 0;
            Signed = json.TryGetValue("signed", out var signed) && true.Equals(signed);
            WordLength = json.TryGetValue("wordLength", out var wordLength) ? Convert.ToInt32(wordLength) : 0;
            IntegerWordLength = json.TryGetValue("integerWordLength", out var integerWordLength) ? Convert.ToInt32(integerWordLength) : 0;
            OverflowIncluded = json.TryGetValue("overflow", out var overflow) && true.Equals(overflow);
            EnumNames = json.TryGetValue("names", out var names) ? ((List<object>)names).Cast<string>().ToArray() : new string[0];
        }

        /// <summary>The type text this description was read from.</summary>
        public string Text { get; }

        /// <summary>The kind, named as the host names type kinds (Int32, Cluster, Array, ...).</summary>
        public string Kind { get; }

        public string Name { get; }

        public bool IsTypedef { get; }

        public string RuntimeName { get; }

        public IReadOnlyList<KeyValuePair<string, EngineType>> Fields { get; }

        public EngineType Element { get; }

        public EngineType Underlying { get; }

        public int Rank { get; }

        public bool Signed { get; }

        public int WordLength { get; }

        public int IntegerWordLength { get; }

        public bool OverflowIncluded { get; }

        public string[] EnumNames { get; }

        /// <summary>Reads a type description from type text.</summary>
        public static EngineType Parse(string text) => From(EngineJson.Parse(text), text);

        private static EngineType From(object json, string text = null) => new EngineType((Dictionary<string, object>)json, text);

        /// <summary>Bytes data of this type takes in place.</summary>
        public int Size
        {
            get
            {
                switch (Kind)
                {
                    case "Void": return 0;
                    case "Boolean": case "Int8": case "UInt8": return 1;
                    case "Int16": case "UInt16": return 2;
                    case "Int32": case "UInt32": case "Single": case "Refnum": case "Occurrence": return 4;
                    case "Int64": case "UInt64": case "Double": case "Extended": case "ComplexSingle": return 8;
                    case "ComplexDouble": case "ComplexExtended": case "Timestamp": return 16;
                    case "FixedPoint": return OverflowIncluded ? 9 : 8;
                    case "ComplexFixedPoint": return OverflowIncluded ? 18 : 16;
                    case "Enum": return Underlying?.Size ?? 2;
                    case "Cluster": return Fields.Sum(f => f.Value.Size);
                    default: return IntPtr.Size; // strings, paths, arrays, classes, variants, pointers
                }
            }
        }

        /// <summary>True when data of this type is held behind a handle.</summary>
        public bool IsHandle => Kind == "String" || Kind == "Path" || Kind == "Array" || Kind == "Variant";

        /// <summary>Frees every handle inside data of this type at <paramref name="data"/> and zeroes it.</summary>
        public void Release(IntPtr data, NativeEngine engine)
        {
            if (Kind == "Cluster")
            {
                int offset = 0;
                foreach (var field in Fields)
                {
                    field.Value.Release(data + offset, engine);
                    offset += field.Value.Size;
                }
                return;
            }
            if (!IsHandle)
            {
                return;
            }
            IntPtr handle = Marshal.ReadIntPtr(data);
            if (handle == IntPtr.Zero)
            {
                return;
            }
            if (Kind == "Array")
            {
                IntPtr block = Marshal.ReadIntPtr(handle);
                int count = ElementCount(block);
                for (int i = 0; i < count; i++)
                {
                    Element.Release(block + 4 * Rank + i * Element.Size, engine);
                }
            }
            engine.DSDisposeHandle(handle);
            Marshal.WriteIntPtr(data, IntPtr.Zero);
        }

        /// <summary>Number of elements of the array whose block is <paramref name="block"/>.</summary>
        public int ElementCount(IntPtr block)
        {
            int count = 1;
            for (int d = 0; d < Rank; d++)
            {
                count *= Marshal.ReadInt32(block, 4 * d);
            }
            return count;
        }

        /// <summary>Writes data of this type at <paramref name="data"/> in the engine's flat form.</summary>
        public void Flatten(IntPtr data, BinaryWriter writer)
        {
            if (Kind == "Cluster")
            {
                int offset = 0;
                foreach (var field in Fields)
                {
                    field.Value.Flatten(data + offset, writer);
                    offset += field.Value.Size;
                }
                return;
            }
            if (!IsHandle)
            {
                var bytes = new byte[Size];
                Marshal.Copy(data, bytes, 0, bytes.Length);
                writer.Write(bytes);
                return;
            }
            if (Kind == "Variant")
            {
                EngineVariant.Flatten(data, writer);
                return;
            }
            IntPtr handle = Marshal.ReadIntPtr(data);
            IntPtr block = handle == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(handle);
            if (Kind != "Array")
            {
                int length = block == IntPtr.Zero ? 0 : Marshal.ReadInt32(block);
                var bytes = new byte[length];
                if (length > 0)
                {
                    Marshal.Copy(block + 4, bytes, 0, length);
                }
                writer.Write(length);
                writer.Write(bytes);
                return;
            }
            for (int d = 0; d < Rank; d++)
            {
                writer.Write(block == IntPtr.Zero ? 0 : Marshal.ReadInt32(block, 4 * d));
            }
            int count = block == IntPtr.Zero ? 0 : ElementCount(block);
            for (int i = 0; i < count; i++)
            {
                Element.Flatten(block + 4 * Rank + i * Element.Size, writer);
            }
        }

        /// <summary>Reads the engine's flat form into data of this type at <paramref name="data"/> (which must hold the default value).</summary>
        public void Unflatten(BinaryReader reader, IntPtr data, NativeEngine engine)
        {
            if (Kind == "Cluster")
            {
                int offset = 0;
                foreach (var field in Fields)
                {
                    field.Value.Unflatten(reader, data + offset, engine);
                    offset += field.Value.Size;
                }
                return;
            }
            if (!IsHandle)
            {
                var bytes = reader.ReadBytes(Size);
                Marshal.Copy(bytes, 0, data, bytes.Length);
                return;
            }
            if (Kind == "Variant")
            {
                EngineVariant.Unflatten(reader, data, engine);
                return;
            }
            if (Kind != "Array")
            {
                Marshal.WriteIntPtr(data, engine.NewStringHandle(reader.ReadBytes(reader.ReadInt32())));
                return;
            }
            var sizes = Enumerable.Range(0, Rank).Select(_ => reader.ReadInt32()).ToArray();
            int count = sizes.Aggregate(1, (a, b) => a * b);
            IntPtr arrayHandle = NewArrayHandle(sizes, engine);
            IntPtr arrayBlock = Marshal.ReadIntPtr(arrayHandle);
            for (int i = 0; i < count; i++)
            {
                Element.Unflatten(reader, arrayBlock + 4 * Rank + i * Element.Size, engine);
            }
            Marshal.WriteIntPtr(data, arrayHandle);
        }

        /// <summary>A new array handle of these dimension sizes holding default elements.</summary>
        public IntPtr NewArrayHandle(int[] sizes, NativeEngine engine)
        {
            int count = sizes.Aggregate(1, (a, b) => a * b);
            int length = 4 * Rank + count * Element.Size;
            IntPtr handle = engine.DSNewHandle(length);
            IntPtr block = Marshal.ReadIntPtr(handle);
            for (int i = 0; i < length; i++)
            {
                Marshal.WriteByte(block, i, 0);
            }
            for (int d = 0; d < Rank; d++)
            {
                Marshal.WriteInt32(block, 4 * d, sizes[d]);
            }
            return handle;
        }
    }
}
