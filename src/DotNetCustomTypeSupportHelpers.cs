using NationalInstruments.DataTypes;
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Provides helper properties to get the NI Types for methods in the managed "LabVIEW" assembly.
    /// </summary>
    public static class DotNetCustomTypeSupportHelpers
    {
        #region Helper Method
        private static NIType CreateMarshalAsPointerGetAddressOfWireMethodTypeHelper()
        {
            // Parameter names and order must match the C export with this name in the "LabVIEW"
            // module and its cdecl convention.
            var methodBuilder = new NativeMethodTypeBuilder("LabVIEW", "NCGMarshalAsPointerGetAddressOfWireData", CallingConvention.Cdecl);
            methodBuilder.AddParameter(NativeMethodParameterType.AdaptToTypePointerToHandle, "sourceDataPointer", NIParameterPassingRule.Required, NIParameterPassingRule.Optional);
            methodBuilder.AddParameter(PFTypes.Boolean, "isUdr", NIParameterPassingRule.Required, NIParameterPassingRule.Optional);
            // The destination is an out-style pointer: optional on input and required on output.
            methodBuilder.AddParameter(PFTypes.IntPtr.MakePointer(), "destinationInteger", NIParameterPassingRule.Optional, NIParameterPassingRule.Required);
            return methodBuilder.CreateNativeMethodType();
        }

        private static NIType CreateMarshalAsPointerCopyDataToWireMethodTypeHelper()
        {
            var methodBuilder = new NativeMethodTypeBuilder("LabVIEW", "NCGMarshalAsPointerCopyDataToWire", CallingConvention.Cdecl);
            methodBuilder.AddParameter(PFTypes.IntPtr, "copyInfoStruct", NIParameterPassingRule.Required, NIParameterPassingRule.Optional);
            methodBuilder.AddParameter(PFTypes.Boolean, "isUdr", NIParameterPassingRule.Required, NIParameterPassingRule.Optional);
            // The output wire is required only on the output side; copyInfoStruct and isUdr are
            // inputs only.
            methodBuilder.AddParameter(NativeMethodParameterType.AdaptToTypePointerToHandle, "outputData", NIParameterPassingRule.Optional, NIParameterPassingRule.Required);
            return methodBuilder.CreateNativeMethodType();
        }
        
        private static NIType DeallocateRefObjCookieAllocationMethodTypeHelper()
        {
            var methodBuilder = new NativeMethodTypeBuilder("LabVIEW", "NCGDeallocateUdrRefObjCookie", CallingConvention.Cdecl);
            methodBuilder.AddParameter(PFTypes.IntPtr, "memoryToDeallocate", NIParameterPassingRule.Required, NIParameterPassingRule.Optional);
            return methodBuilder.CreateNativeMethodType();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Type for the GetAddressOfWireData callback method to get the pointer from a representation in memory.
        /// </summary>
        /// <remarks>This corresponds to NCG Library C API Method NCGMarshalAsPointerGetAddressOfWireData.</remarks>
        public static NIType GetAddressOfWireDataCallbackMethodType
        {
            get { return _getAddresOfWireDataCallback.Value; }
        }

        /// <summary>
        /// Type for the DeallocateRefObjCookieAllocationCallback method to deallocate the cookie passed in CopyDataToWire.
        /// </summary>
        /// <remarks>This corresponds to NCG Library C API Method NCGDeallocateUdrRefObjCookie.</remarks>
        public static NIType DeallocateRefObjCookieAllocationCallbackMethodType
        {
            get { return _deallocateRefObjCookieAllocationCallback.Value; }
        }

        /// <summary>
        /// Type for the CopyDataToWire callback method to copy data to a wire.
        /// </summary>
        /// <remarks>This corresponds to NCG Library C API Method NCGMarshalAsPointerCopyDataToWire.</remarks>
        public static NIType CopyDataToWireMethodType
        {
            get { return _copyDataToWireCallback.Value; }
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Each method type is built once on first use and then shared by every caller.
        /// </summary>
        private static readonly Lazy<NIType> _getAddresOfWireDataCallback = new Lazy<NIType>(CreateMarshalAsPointerGetAddressOfWireMethodTypeHelper);
        private static readonly Lazy<NIType> _copyDataToWireCallback = new Lazy<NIType>(CreateMarshalAsPointerCopyDataToWireMethodTypeHelper);
        private static readonly Lazy<NIType> _deallocateRefObjCookieAllocationCallback = new Lazy<NIType>(DeallocateRefObjCookieAllocationMethodTypeHelper);
        #endregion
    }
}
