// Stand-in for the runtime engine's managed side: type and data flattening over the host's execution library.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NationalInstruments.Core;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Flattens types and data through the host's execution library
    /// (<see cref="NativeRuntimeExecutionLibrary.Instance"/>). A flattened variant is the int32
    /// application version followed by the flattened type.
    /// </summary>
    public static class NativeExecutionLibraryRestricted
    {
        private static NativeRuntimeExecutionLibrary Library => NativeRuntimeExecutionLibrary.Instance;

        /// <summary>
        /// The type description of JSON type text (as the type serializer writes it, or that text
        /// as a JSON string literal), named <paramref name="topLevelTypeName"/>; the null type
        /// when the text is no type.
        /// </summary>
        public static NativeDataType CreateNativeDataTypeFromJsonFlatTDR(string typeAsJson, string topLevelTypeName, NativeLVContext context)
        {
            try
            {
                object parsed = Engine.EngineJson.Parse(typeAsJson);
                var json = (System.Collections.Generic.Dictionary<string, object>)(parsed is string text ? Engine.EngineJson.Parse(text) : parsed);
                if (!json.ContainsKey("kind"))
                {
                    return new NativeDataType(TdrPointer.NullTdr, Library);
                }
                if (!string.IsNullOrEmpty(topLevelTypeName))
                {
                    json["name"] = topLevelTypeName;
                }
                return new NativeDataType(Library.NativeInstance.Engine.NewType(Engine.EngineJson.Write(json)), Library);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                return new NativeDataType(TdrPointer.NullTdr, Library);
            }
        }

        public static byte[] FlattenNativeDataType(NativeLVContext context, NativeDataType type) => Library.FlattenNativeDataType(context, type);

        public static NativeDataType UnflattenNativeDataType(NativeLVContext context, byte[] flattenedType) => Library.UnflattenNativeDataType(context, flattenedType);

        public static byte[] FlattenNativeDataTypeAsVariant(NativeLVContext context, NativeDataType type, int majorApplicationVersion) =>
            BitConverter.GetBytes(majorApplicationVersion).Concat(FlattenNativeDataType(context, type)).ToArray();

        public static NativeDataType ExtractNativeDataTypeFromFlattenedVariant(NativeLVContext context, byte[] flattenedVariant)
        {
            if (flattenedVariant.Length < sizeof(int))
            {
                throw new NIErrorException((int)MgErr.InvalidFile, "Not a flattened variant.");
            }
            return UnflattenNativeDataType(context, flattenedVariant.Skip(sizeof(int)).ToArray());
        }

        /// <summary>The engine's flat form of the data in <paramref name="data"/>.</summary>
        public static byte[] FlattenTdrData(NativeDataType type, IntPtr data)
        {
            var engine = Library.NativeInstance.Engine;
            engine.NCGFlattenTdrData(type.TdrPointer, data, out uint size, out IntPtr handle).ThrowIfError("NCGFlattenTdrData");
            try
            {
                var bytes = new byte[size];
                Marshal.Copy(Marshal.ReadIntPtr(handle), bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                engine.DSDisposeHandle(handle);
            }
        }

        public static IntPtr AllocateTdrDataBuffer(NativeDataType type, bool initializeToDefault) => Library.AllocateTdrDataBuffer(type, initializeToDefault);

        public static void UnflattenDataToTdrDataPointer(byte[] data, int length, int offset, NativeDataType type, IntPtr buffer) =>
            Library.UnflattenDataToTdrDataPointer(data, length, offset, type, buffer);
    }
}
