using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Marshaling helpers for ActiveX library.
    /// </summary>
    internal static class MarshalingHelper
    {
        /// <summary>
        /// Create a marshaled structure from a  structure pointer.
        /// </summary>
        /// <typeparam name="T">Structure to marshal to.</typeparam>
        /// <param name="unmanagedStructure">Pointer to unmanaged structure.</param>
        /// <returns>Marshaled structure.</returns>
        internal static T GetMarshaledStruct<T>(this IntPtr unmanagedStructure)
        {
            // Copies the native structure into a managed value. Pointer fields in the copy still
            // point at native memory, which the owner of the copy must free.
            return (T)Marshal.PtrToStructure(unmanagedStructure, typeof(T));
        }

        /// <summary>
        /// Frees a COM allocated memory block at a pointer location and sets this pointer to null.
        /// </summary>
        /// <param name="pointerToComAllocation">Pointer to the COM allocation.</param>
        internal static void FreeComAllocationAndSetToZero(ref IntPtr pointerToComAllocation)
        {
            // Zeroing through ref makes a repeat call a no-op. Callers pass struct fields, not
            // properties, so the zero is written back into the stored struct.
            if (pointerToComAllocation != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pointerToComAllocation);
                pointerToComAllocation = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Checks if a parameter is an input parameter.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        /// <returns></returns>
        internal static bool IsInputParameter(this ParameterInformation parameter)
        {
            // True whenever this bit is set, whatever other flags are present.
            return (parameter.ParameterFlags & ParameterFlags.ParameterIn) != 0;
        }

        /// <summary>
        /// Checks if a parameter is an output parameter.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        /// <returns></returns>
        internal static bool IsOutputParameter(this ParameterInformation parameter)
        {
            return (parameter.ParameterFlags & ParameterFlags.ParameterOut) != 0;
        }

        /// <summary>
        /// Checks if a parameter is both an input and an output parameter.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        /// <returns></returns>
        internal static bool IsInputOutputParameter(this ParameterInformation parameter)
        {
            // Requires both bits; a parameter marked only in, or only out, returns false.
            return IsInputParameter(parameter) && IsOutputParameter(parameter);
        }

        /// <summary>
        /// Checks if a parameter is an enum parameter.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        /// <returns></returns>
        internal static bool IsParameterOfEnumType(this ParameterInformation parameter)
        {
            return (parameter.ParameterFlags & ParameterFlags.ParameterIsEnumType) != 0;
        }

        /// <summary>
        /// Checks if a property is a separate enum.
        /// </summary>
        /// <param name="property">Property.</param>
        /// <returns></returns>
        internal static bool IsPropertyOfEnumType(this PropertyInformation property)
        {
            // Tests the 0x800 bit defined on PropertyInformation.
            return (property.Flags & PropertyInformation.PropertyAllocatedInSeparateEnum) != 0;
        }
    }
}
