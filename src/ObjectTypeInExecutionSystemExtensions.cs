using System;
using System.Globalization;
using System.Linq;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Extension methods for working with ObjectTypeInExecutionSystem,
    /// primarily for serialization.
    /// </summary>
    public static class ObjectTypeInExecutionSystemExtensions
    {
        /// <summary>
        /// Four bytes each, matching SerializedSize; the comments give the ASCII letters.
        /// </summary>
        static readonly byte[] VirtualInstrumentLinkObjTypeBytes = { 66 /*B*/, 83 /*S*/, 86 /*V*/, 73 /*I*/ };
        static readonly byte[] ClassLinkObjTypeBytes = { 67 /*C*/, 76 /*L*/, 73 /*I*/, 66 /*B*/ };

        /// <summary>
        /// The number of bytes to use when serializing a RuntimeType
        /// </summary>
        public const int SerializedSize = 4;

        /// <summary>
        /// Gets the encoding from LabVIEW NXG to runtime engine of the
        /// serialized object type in the execution system
        /// </summary>
        /// <param name="type">A LabVIEW NXG object type in the execution system</param>
        /// <returns>The appropriate encoding of the runtime type for serialization</returns>
        /// <exception cref="System.ArgumentException"><paramref name="type">type</paramref> is not a valid ObjectTypeInExecutionSystem</exception>
        public static byte[] ToRuntimeEngineEncoding(this ObjectTypeInExecutionSystem type)
        {
            switch (type)
            {
                // Encodes as LabVIEW BSVI, required by the runtime engine
                case ObjectTypeInExecutionSystem.VirtualInstrument:
                    // The shared static array is returned, so a caller that writes into it changes
                    // the encoding for everyone.
                    return VirtualInstrumentLinkObjTypeBytes;
                // Encodes as LabVIEW CLIB, required by the runtime engine
                case ObjectTypeInExecutionSystem.Class:
                    return ClassLinkObjTypeBytes;
                default:
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unrecognized RuntimeType \"{0}\"", type));
            }
        }

        /// <summary>
        /// Gets an <see cref="ObjectTypeInExecutionSystem"/> from a serialized LabVIEW runtime engine RTType control.
        /// </summary>
        /// <param name="serializedType">A serialized value of a LabVIEW runtime engine RTType for Object Refnums.
        /// Must have a length of <see href="ObjectTypeInExecutionSystemExtensions.SerializedSize">SerializedSize</see>.</param>
        /// <returns>The corresponding <see cref="ObjectTypeInExecutionSystem"/></returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="serializedType"/> is null</exception>
        /// <exception cref="System.ArgumentException"><paramref name="serializedType"/> does not represent a valid ObjectTypeInExecutionSystem</exception>
        public static ObjectTypeInExecutionSystem FromRuntimeEngineEncoding(byte[] serializedType)
        {
            Verifier.VerifyArgumentIsNotNull(serializedType, nameof(serializedType));

            // SequenceEqual also compares length, so input of any length other than 4 falls
            // through to the exception.
            if (VirtualInstrumentLinkObjTypeBytes.SequenceEqual(serializedType))
                return ObjectTypeInExecutionSystem.VirtualInstrument;
            if (ClassLinkObjTypeBytes.SequenceEqual(serializedType))
                return ObjectTypeInExecutionSystem.Class;

            // The message lists the bytes as comma-separated decimal values, for example
            // "66,83,86,73".
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unrecognized serialized RuntimeType \"{0}\"", string.Join(",", serializedType)));
        }
    }
}
