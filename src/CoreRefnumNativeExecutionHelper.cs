/*
 * Maps the refnum flavor of a native data type to the matching NI type. The class is exported
 * through MEF under the refnum-to-NI-type interface. Queues, notifiers and data value references
 * build their element type through NativeCompilerLibrary.GetContainerRefnumSubTD with the given
 * serializer. The other listed flavors map to fixed types.
 */
using System.ComponentModel.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Compiler;
using static NationalInstruments.NativeTarget.Runtime.NativeDataLibrary;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Handles computing NI types for native data types.
    /// </summary>
    [Export(typeof(IRefnumNativeDataTypeToNITypeExecutionHelper))]
    public sealed class CoreRefnumNativeExecutionHelper : IRefnumNativeDataTypeToNITypeExecutionHelper
    {
        #region IRefnumNativeExecutionHelper implementation

        /// <inheritdoc />
        public NIType GetNIType(NativeDataType nativeDataType, IJsonTypeSerialization serializer)
        {
            var refnumFlavor = nativeDataType.RefnumFlavor;
            switch (refnumFlavor)
            {
                case RefnumFlavor.GenericRefnum:
                    return PFTypes.GenericRefnum;
                case RefnumFlavor.EventQueue:
                    return PFTypes.MakeQueue(NativeCompilerLibrary.Instance.GetContainerRefnumSubTD(nativeDataType, serializer));
                case RefnumFlavor.Notifier:
                    return PFTypes.MakeNotifier(NativeCompilerLibrary.Instance.GetContainerRefnumSubTD(nativeDataType, serializer));
                case RefnumFlavor.DvrRef:
                    // The external flag picks between the two DVR constructors. Both wrap the same
                    // element type from GetContainerRefnumSubTD.
                    bool isExternalDataValueReference = nativeDataType.IsDataValueReferenceExternal();
                    var dvrRefnumType = NativeCompilerLibrary.Instance.GetContainerRefnumSubTD(nativeDataType, serializer);
                    return isExternalDataValueReference
                        ? PFTypes.MakeExternalDataValueReference(dvrRefnumType)
                        : PFTypes.MakeDataValueReference(dvrRefnumType);
                case RefnumFlavor.VIRef:
                    return DfirTypes.VIRefnum;
                case RefnumFlavor.UserEvent:
                    // The UserEvent flavor maps to the occurrence type.
                    return PFTypes.Occurrence;
                case RefnumFlavor.Class:
                    return TargetCommonTypes.GObject;
                // Any flavor not listed here yields NIType.Unset instead of throwing, so callers
                // must check for Unset.
                default:
                    return NIType.Unset;
            }
        }
        #endregion
    }
}
