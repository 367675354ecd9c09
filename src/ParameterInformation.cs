/*
 * Copies a native parameter description struct and wraps its data-type descriptor in a
 * NativeDataType. It exposes the flags, the required status, the type pointer and three ANSI name
 * strings. Dispose releases the NativeDataType and the finalizer does not; both paths free the
 * three native name strings.
 */
using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Runtime;
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.NativeTarget
{
    #region Internal Definitions
    sealed class ParameterInformation : IDisposable
    {
        #region Constructor
        internal ParameterInformation(IntPtr parameterStructPointer)
        {
            _parameterStruct = MarshalingHelper.GetMarshaledStruct<ParameterStruct>(parameterStructPointer);
            // The type descriptor is bound to NativeExecutionLibrary.Instance.
            _nativeDataType = new NativeDataType(_parameterStruct.ParameterTdr, NativeExecutionLibrary.Instance);
        }

        ~ParameterInformation()
        {
            Dispose(false);
        }
        #endregion

        #region Private Fields
        private ParameterStruct _parameterStruct;
        private NativeDataType _nativeDataType;
        #endregion

        #region Internal Properties
        internal ParameterFlags ParameterFlags { get { return _parameterStruct.ParameterFlags; } }

        internal bool Required { get { return _parameterStruct.Required; } }

        internal TdrPointer ParameterTdr { get { return _nativeDataType.TdrPointer; } }

        /// <summary>
        /// Each read decodes the native string again, so names must be read before Dispose frees
        /// them.
        /// </summary>
        internal string DataName { get { return Marshal.PtrToStringAnsi(_parameterStruct.DataName); } }

        internal string ShortName { get { return Marshal.PtrToStringAnsi(_parameterStruct.ShortName); } }

        internal string LongName { get { return Marshal.PtrToStringAnsi(_parameterStruct.LongName); } }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDispose)
        {
            if (isDispose)
            {
                // The null-conditional call, together with clearing the field just below, makes a
                // second Dispose skip this step.
                _nativeDataType?.Dispose();
            }
            _nativeDataType = null;

            // These strings are freed on both paths because they are native memory that the
            // garbage collector does not track.
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _parameterStruct.DataName);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _parameterStruct.LongName);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _parameterStruct.ShortName);
        }
        #endregion
    }
    #endregion
}
