// Stand-in for the runtime engine: type descriptions (TDRs) and data laid out by them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// Type exports. Each <see cref="TdrPointer"/> handed out is a reference of its own to a type
    /// description; disposing it releases that reference only.
    /// </summary>
    public sealed partial class NativeEngine
    {
        private readonly Dictionary<IntPtr, EngineType> _types = new Dictionary<IntPtr, EngineType>();

        /// <summary>A new reference to the type described by <paramref name="typeText"/>.</summary>
        public TdrPointer NewType(string typeText) => NewType(EngineType.Parse(typeText));

        /// <summary>A new reference to <paramref name="type"/>.</summary>
        public TdrPointer NewType(EngineType type)
        {
            var tdr = new TdrPointer((IntPtr)NextHandle());
            lock (_lock)
            {
                _types[tdr.Value] = type;
            }
            return tdr;
        }

        /// <summary>The type behind a reference; throws for a reference not handed out or already released.</summary>
        public EngineType FindType(TdrPointer tdr)
        {
            lock (_lock)
            {
                return _types.TryGetValue(tdr.Value, out var type) ? type : throw new ArgumentException("Not a type of the runtime engine.");
            }
        }

        /// <summary>Releases a type reference.</summary>
        public MgErr DisposeType(TdrPointer tdr)
        {
            lock (_lock)
            {
                return _types.Remove(tdr.Value) ? MgErr.NoError : MgErr.MgArgErr;
            }
        }

        public MgErr NCGInflateDefaultData(TdrPointer dataType, IntPtr data)
        {
            int size = FindType(dataType).Size;
            for (int i = 0; i < size; i++)
            {
                Marshal.WriteByte(data, i, 0);
            }
            return MgErr.NoError;
        }

        public MgErr NCGDeflateData(TdrPointer dataType, IntPtr data)
        {
            FindType(dataType).Release(data, this);
            return MgErr.NoError;
        }

        /// <summary>Flattens data into a new handle (freed by the caller with DSDisposeHandle).</summary>
        public MgErr NCGFlattenTdrData(TdrPointer tdr, IntPtr sourceTdrDataPointer, out uint flattenedTdrDataSize, out IntPtr flattenedTdrData)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                FindType(tdr).Flatten(sourceTdrDataPointer, writer);
            }
            byte[] bytes = stream.ToArray();
            flattenedTdrData = NewHandle(bytes);
            flattenedTdrDataSize = (uint)bytes.Length;
            return MgErr.NoError;
        }

        /// <summary>Frees a data buffer allocated by the engine for a type, with what it holds.</summary>
        public MgErr NCGFreeTdrDataBuffer(TdrPointer tdr, IntPtr tdrDataBuffer)
        {
            FindType(tdr).Release(tdrDataBuffer, this);
            return DSDisposePointer(tdrDataBuffer);
        }

        public MgErr NCGUnflattenLVXML(string flattenedXmlValue, TdrPointer tdrPtr, out IntPtr unflattenedData)
        {
            // No XML form of data is known to this engine.
            unflattenedData = IntPtr.Zero;
            return MgErr.MgArgErr;
        }

        /// <summary>A new reference to the type a container refnum holds, or the null type when it holds none.</summary>
        public TdrPointer NCGGetContainerRefnumSubTD(TdrPointer nativeType)
        {
            var type = FindType(nativeType);
            return type.Kind == "Refnum" && type.Element != null ? NewType(type.Element) : TdrPointer.NullTdr;
        }
    }
}
