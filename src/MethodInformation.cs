/*
 * Turns a native method description, given as a pointer, into a managed object that owns its
 * unmanaged memory. The constructor copies the struct once and eagerly wraps each entry of its
 * contiguous parameter array. The name and help getters decode ANSI strings from the copied
 * pointers on every call. Disposing frees every COM-allocated string and the parameter array, and
 * zeroes them, so a repeated Dispose or the later finalizer frees nothing twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// This class provides a managed representation of ActiveX method descriptions.
    /// </summary>
    internal sealed class MethodInformation : IDisposable
    {
        private MethodStruct _methodStruct;
        internal MethodInformation(IntPtr methodInformationStructPointer)
        {
            // The struct is copied by value, but its pointer fields still refer to native memory
            // that this object now frees.
            _methodStruct = methodInformationStructPointer.GetMarshaledStruct<MethodStruct>();
            // The parameter list is built from the array pointer before anything can free it.
            ParameterInformationList = CreateParameterInformationList(_methodStruct);
        }

        /// <summary>
        /// Gets the parameter info of the method
        /// </summary>
        internal IEnumerable<ParameterInformation> ParameterInformationList { get; private set; }

        /// <summary>
        /// Finalizes the method information.
        /// </summary>
        ~MethodInformation()
        {
            // The finalizer path leaves the parameter objects alone and frees only this object's
            // own native blocks.
            Dispose(false);
        }

        /// <summary>
        /// Gets the help description of the method. 
        /// </summary>
        internal string HelpDescription
        {
            get
            {
                // After Dispose the pointer is zero, so this returns null rather than reading
                // freed memory.
                return Marshal.PtrToStringAnsi(_methodStruct.HelpDescription);
            }
        }

        /// <summary>
        /// Gets the Method Database name of method. 
        /// </summary>
        internal string DataName
        {
            get
            {
                return Marshal.PtrToStringAnsi(_methodStruct.DataName);
            }
        }

        /// <summary>
        /// Gets the short name of method. 
        /// </summary>
        internal string ShortName
        {
            get
            {
                return Marshal.PtrToStringAnsi(_methodStruct.ShortName);
            }
        }

        /// <summary>
        /// Gets the long name of method. 
        /// </summary>
        internal string LongName
        {
            get
            {
                return Marshal.PtrToStringAnsi(_methodStruct.LongName);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDispose)
        {
            if (isDispose)
            {
                foreach (var parameter in ParameterInformationList)
                {
                    parameter.Dispose();
                }
            }
            // Swapping in an empty sequence keeps a second Dispose from disposing the parameters
            // again.
            ParameterInformationList = Enumerable.Empty<ParameterInformation>();

            MarshalingHelper.FreeComAllocationAndSetToZero(ref _methodStruct.HelpDescription);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _methodStruct.DataName);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _methodStruct.LongName);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _methodStruct.ShortName);
            // The array is freed last, after the parameter objects built from addresses inside it
            // were disposed.
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _methodStruct.ParameterStructArrayPointer);
        }


        private List<ParameterInformation> CreateParameterInformationList(MethodStruct methodStruct)
        {
            List<ParameterInformation> paramInfoList = new List<ParameterInformation>(methodStruct.NumberOfParameters);

            for (int i = 0; i < methodStruct.NumberOfParameters; i++)
            {
                // The entries are laid out back to back, so with a 24-byte ParameterStruct the
                // entry for i = 2 starts 48 bytes past the base.
                IntPtr parameterInformationStructPointer = IntPtr.Add(methodStruct.ParameterStructArrayPointer, i * Marshal.SizeOf(typeof(ParameterStruct)));
                paramInfoList.Add(new ParameterInformation(parameterInformationStructPointer));
            }
            return paramInfoList;
        }
    }
}
