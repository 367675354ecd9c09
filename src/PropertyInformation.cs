using System;
using System.Runtime.InteropServices;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.DataTypes;
using NationalInstruments.Core;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// This class provides a managed representation of ActiveX property descriptions.
    /// </summary>
    internal sealed class PropertyInformation : IDisposable
    {
        /// <summary>
        /// Property flag set when the property value is held in a separate enum.
        /// </summary>
        internal const int PropertyAllocatedInSeparateEnum = 0x800;

        /// <summary>
        /// Copy of the native struct. Its four string pointers are owned by this object and freed
        /// in Dispose.
        /// </summary>
        private PropertyStruct _propertyStruct;
        private NativeDataType _nativePropertyType;
        internal PropertyInformation(IntPtr propertyInfoStructPointer)
        {
            _propertyStruct = propertyInfoStructPointer.GetMarshaledStruct<PropertyStruct>();
            // Wraps the property's type descriptor. The wrapper is disposed only on an explicit
            // Dispose, and the descriptor pointer itself is never freed in this class.
            _nativePropertyType = new NativeDataType(_propertyStruct.PropertyTdr, NativeCompilerLibrary.Instance);
        }

        /// <summary>
        /// Finalizes the property information.
        /// </summary>
        ~PropertyInformation()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the property read write policy. 
        /// </summary>
        internal NIFieldAccessPolicies ReadWritePolicy
        {
            get
            {
                // Values other than Read, Write and ReadWrite are logged and reported as Default.
                return GetFieldAccessPolicyFromMarshalledAccessPolicy(_propertyStruct.ReadWritePolicy);
            }
        }

        /// <summary>
        /// Gets the property flags 
        /// </summary>
        internal int Flags
        {
            get
            {
                return _propertyStruct.Flags;
            }
        }

        /// <summary>
        /// Gets the property type.
        /// </summary>
        internal TdrPointer PropertyTdr
        {
            get
            {
                return _propertyStruct.PropertyTdr;
            }
        }

        /// <summary>
        /// Gets the help description of the property.
        /// </summary>
        internal string HelpDescription
        {
            get
            {
                return Marshal.PtrToStringAnsi(_propertyStruct.HelpDescription);
            }
        }

        /// <summary>
        /// Gets the Method DataBase name of the property.
        /// </summary>
        internal string DataName
        {
            get
            {
                return Marshal.PtrToStringAnsi(_propertyStruct.DataName);
            }
        }

        /// <summary>
        /// Gets the short name of the property.
        /// </summary>
        internal string ShortName
        {
            get
            {
                return Marshal.PtrToStringAnsi(_propertyStruct.ShortName);
            }
        }

        /// <summary>
        /// Gets the long name of the property.
        /// </summary>
        internal string LongName
        {
            get
            {
                return Marshal.PtrToStringAnsi(_propertyStruct.LongName);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

  
        private NIFieldAccessPolicies GetFieldAccessPolicyFromMarshalledAccessPolicy(PropertyAccessPolicy accessPolicy)
        {
            // Default is the result both for ReadWrite and for any unrecognised value.
            NIFieldAccessPolicies nIFieldAccessPolicy = NIFieldAccessPolicies.Default;
            switch (accessPolicy)
            {
                case PropertyAccessPolicy.ReadWrite:
                    nIFieldAccessPolicy = NIFieldAccessPolicies.Default;
                    break;
                case PropertyAccessPolicy.Read:
                    nIFieldAccessPolicy = NIFieldAccessPolicies.Read;
                    break;
                case PropertyAccessPolicy.Write:
                    nIFieldAccessPolicy = NIFieldAccessPolicies.Write;
                    break;
                default:
                    Log.ReportErrorInternal(1425566163,"The ReadWrite access policy can only be Read, Write or ReadWrite.");
                    break;
            }
            return nIFieldAccessPolicy;
        }

        private void Dispose(bool isDispose)
        {
            if (isDispose)
            {
                // On the finalizer path the wrapper is not disposed; its reference is only dropped
                // below.
                _nativePropertyType.Dispose();
            }
            _nativePropertyType = null;
            // After these calls the string properties return null, because PtrToStringAnsi returns
            // null for a zero pointer.
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _propertyStruct.HelpDescription);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _propertyStruct.DataName);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _propertyStruct.LongName);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _propertyStruct.ShortName);
        }
    }
}
