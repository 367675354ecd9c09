// Stand-in for the runtime engine: type descriptions (TDRs) and data flattened by them.
using System;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>Type exports. The engine holds no type descriptions yet, so each refuses its argument.</summary>
    public sealed partial class NativeEngine
    {
        public MgErr NCGFlattenTdrData(TdrPointer tdr, IntPtr sourceTdrDataPointer, out uint flattenedTdrDataSize, out IntPtr flattenedTdrData)
        {
            flattenedTdrDataSize = 0;
            flattenedTdrData = IntPtr.Zero;
            return MgErr.MgArgErr;
        }

        public MgErr NCGFreeTdrDataBuffer(TdrPointer tdr, IntPtr tdrDataBuffer) => MgErr.MgArgErr;

        public MgErr NCGUnflattenLVXML(string flattenedXmlValue, TdrPointer tdrPtr, out IntPtr unflattenedData)
        {
            unflattenedData = IntPtr.Zero;
            return MgErr.MgArgErr;
        }

        /// <summary>The type a container refnum holds; none is known, so the null type.</summary>
        public TdrPointer NCGGetContainerRefnumSubTD(TdrPointer nativeType) => TdrPointer.NullTdr;
    }
}
