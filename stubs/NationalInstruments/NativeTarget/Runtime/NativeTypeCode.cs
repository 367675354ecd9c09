// Stand-in for the runtime engine's managed side: the kind of a type description.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>The kind of an engine type description.</summary>
    public enum NativeTypeCode : short
    {
        Void, Boolean, Int8, Int16, Int32, Int64, UInt8, UInt16, UInt32, UInt64, IntPtr, UIntPtr,
        Single, Double, Extended, ComplexSingle, ComplexDouble, ComplexExtended, FixedPoint, ComplexFixedPoint,
        String, Path, Timestamp, Variant, Array, Cluster, Class, Refnum, Enum, Occurrence, Function, Parameter,
    }
}
