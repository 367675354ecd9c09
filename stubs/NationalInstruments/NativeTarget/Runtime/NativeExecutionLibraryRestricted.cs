// Stand-in for the runtime engine's managed side: the host's flattener calls into the engine.
using System;
using System.Runtime.InteropServices;
using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Runtime.Engine;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Flattens and unflattens types and data through the runtime engine's flattener exports. An
    /// engine error comes out as an <see cref="NIErrorException"/>.
    /// </summary>
    public static class NativeExecutionLibraryRestricted
    {
        private static NativeRuntimeExecutionLibrary Library => NativeRuntimeExecutionLibrary.Instance;

        private static NativeEngine Engine => Library.NativeInstance.Engine;

        /// <summary>The type that <paramref name="typeAsJson"/> describes; its TDR is null when the engine can't read it.</summary>
        public static NativeDataType CreateNativeDataTypeFromJsonFlatTDR(string typeAsJson, string topLevelTypeName, NativeLVContext context)
        {
            return new NativeDataType(Engine.NCGCreateTypeFromJsonFlatTDR(typeAsJson, topLevelTypeName), Library);
        }

        /// <summary>The flat form of a type.</summary>
        public static byte[] FlattenNativeDataType(NativeLVContext context, NativeDataType nativeType)
        {
            ThrowIfError(Engine.NCGFlattenType(nativeType.TdrPointer, out IntPtr handle));
            return TakeHandle(handle);
        }

        /// <summary>The flat form of a typed variant of the type, for the given major application version.</summary>
        public static byte[] FlattenNativeDataTypeAsVariant(NativeLVContext context, NativeDataType nativeType, int majorApplicationVersion)
        {
            ThrowIfError(Engine.NCGFlattenTypeAsVariant(nativeType.TdrPointer, majorApplicationVersion, out IntPtr handle));
            return TakeHandle(handle);
        }

        /// <summary>The type of a flat type.</summary>
        public static NativeDataType UnflattenNativeDataType(NativeLVContext context, byte[] flattenedType)
        {
            return WithBytes(flattenedType, (pointer, length) =>
            {
                ThrowIfError(Engine.NCGUnflattenType(pointer, length, out var tdr));
                return new NativeDataType(tdr, Library);
            });
        }

        /// <summary>The type of the value in a flat typed variant.</summary>
        public static NativeDataType ExtractNativeDataTypeFromFlattenedVariant(NativeLVContext context, byte[] flattenedVariant)
        {
            return WithBytes(flattenedVariant, (pointer, length) =>
            {
                ThrowIfError(Engine.NCGGetTypeFromFlattenedVariant(pointer, length, out var tdr));
                return new NativeDataType(tdr, Library);
            });
        }

        /// <summary>The flat form of the data of the type at <paramref name="data"/>.</summary>
        public static byte[] FlattenTdrData(NativeDataType nativeType, IntPtr data)
        {
            ThrowIfError(Engine.NCGFlattenTdrData(nativeType.TdrPointer, data, out uint size, out IntPtr handle));
            return TakeHandle(handle);
        }

        /// <summary>A new data buffer of the type holding its default value (the engine's buffers always start so).</summary>
        public static IntPtr AllocateTdrDataBuffer(NativeDataType nativeType, bool initializeToDefault)
        {
            ThrowIfError(Engine.NCGAllocateTdrDataBuffer(nativeType.TdrPointer, out IntPtr buffer));
            return buffer;
        }

        /// <summary>Reads data of the type from <paramref name="length"/> flat bytes, from <paramref name="offset"/>, into <paramref name="data"/>.</summary>
        public static void UnflattenDataToTdrDataPointer(byte[] flattenedData, int length, int offset, NativeDataType nativeType, IntPtr data)
        {
            WithBytes(flattenedData, (pointer, size) =>
            {
                ThrowIfError(Engine.NCGUnflattenTdrData(pointer, Math.Min(length, size), offset, nativeType.TdrPointer, data));
                return 0;
            });
        }

        private static T WithBytes<T>(byte[] bytes, Func<IntPtr, int, T> use)
        {
            IntPtr pointer = Library.DSNewPtr(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, pointer, bytes.Length);
                return use(pointer, bytes.Length);
            }
            finally
            {
                Library.DSDisposePointer(pointer);
            }
        }

        private static byte[] TakeHandle(IntPtr handle)
        {
            var bytes = new byte[Engine.DSGetHandleSize(handle)];
            Marshal.Copy(Marshal.ReadIntPtr(handle), bytes, 0, bytes.Length);
            Library.DSDisposeHandle(handle);
            return bytes;
        }

        private static void ThrowIfError(MgErr error)
        {
            if (error != MgErr.NoError)
            {
                throw new NIErrorException((int)error, ErrorDatabase.GetDescription((int)error));
            }
        }
    }
}
