using System;
using System.ComponentModel.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Compiler;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Maps .NET refnum native data types to NITypes. Shared, so one instance serves all importers.
    /// </summary>
    [Export(typeof(IRefnumNativeDataTypeToNITypeExecutionHelper))]
    [Export(typeof(DotNetRefnumNativeDataTypeToNITypeExecutionHelper))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DotNetRefnumNativeDataTypeToNITypeExecutionHelper : IRefnumNativeDataTypeToNITypeExecutionHelper
    {
        /// <summary>
        /// Never throws for catchable exceptions; NIType.Unset signals either a non-.NET refnum or
        /// a failed conversion, and the serializer is not used.
        /// </summary>
        public NIType GetNIType(
            NativeDataType nativeDataType,
            IJsonTypeSerialization serializer)
        {
            try
            {
                return ConvertToNIType(nativeDataType);
            }
            catch(Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                //The number of references to exceptions crossing the runtime-design time barrier should be reduced
                //as listed https://msdn.microsoft.com/en-us/library/seyhszts(v=VS.120).aspx
                //Also apart from crossing the barrier this routine also acts as a utility
                //which can be used from design time and runtime and it is upto the caller to handle the error
                return NIType.Unset;
            }
        }

        private static NIType ConvertToNIType(NativeDataType nativeDataType)
        {
            var resultType = NIType.Unset;
            // Only the .NET refnum flavor is converted; every other flavor gives NIType.Unset.
            if (nativeDataType.RefnumFlavor == NativeDataLibrary.RefnumFlavor.DotNetRefnum)
            {
                // Type.GetType gives null for an assembly-qualified name that cannot be resolved.
                // The resulting exception from the conversion is caught by GetNIType and turned
                // into Unset.
                resultType = Type.GetType(nativeDataType.AssemblyQualifiedName).ConvertDotNetTypeToNITypeDeprecated();
            }
            return resultType;
        }
    }
}
