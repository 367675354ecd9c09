/*
 * Decides which refnum NI types can be serialized for native execution and builds the
 * RefnumNativeExecutionInformation for each. HandlesRefnumType and GetNativeExecutionInformation
 * test the same seven refnum predicates. A caller that checks HandlesRefnumType first therefore
 * never reaches the exception at the end.
 */
using System.ComponentModel.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Primarily handles serialized native execution information for refnums for execution over a native API.
    /// </summary>
    [Export(typeof(IRefnumNativeExecutionJSONSerializerHelper))]
    public sealed class CoreRefnumNativeExecutionJsonSerializerHelper : IRefnumNativeExecutionJSONSerializerHelper
    {
        #region IRefnumNativeExecutionJSONSerializerHelper implementation

        /// <inheritdoc />
        public bool HandlesRefnumType(NIType refnumType)
        {
            // Keep this list in step with the branches of GetNativeExecutionInformation; a type
            // accepted here but missing there throws ArgumentException.
            return refnumType.IsQueue() ||
                   refnumType.IsNotifier() ||
                   refnumType.IsOccurrence() ||
                   refnumType.IsDataValueReference() ||
                   refnumType.IsExternalDataValueReference() ||
                   refnumType.IsVIRefnum() ||
                   refnumType.IsGenericRefnum();
        }

        /// <inheritdoc />
        public RefnumNativeExecutionInformation GetNativeExecutionInformation(NIType refnumType)
        {
            // The checks run in order and the first match wins, so a type satisfying several
            // predicates gets the earliest branch's result.
            if (refnumType.IsQueue())
            {
                return RefnumNativeExecutionInformation.FormRefnumInfoForRefnum(RefnumKind.Queue);
            }
            else if (refnumType.IsNotifier())
            {
                return RefnumNativeExecutionInformation.FormRefnumInfoForRefnum(RefnumKind.Notifier);
            }
            else if (refnumType.IsOccurrence())
            {
                return RefnumNativeExecutionInformation.FormRefnumInfoForRefnum(RefnumKind.Occurrence);
            }
            else if (refnumType.IsDataValueReference())
            {
                // Internal and external data value references share RefnumKind.DataValueReference.
                // Only the extra serialized string, "0" here and "1" for external, tells them
                // apart.
                return RefnumNativeExecutionInformation.FormRefnumInfoForRefnumWithAdditionalStringToSerialize(RefnumKind.DataValueReference, "0");
            }
            else if (refnumType.IsExternalDataValueReference())
            {
                return RefnumNativeExecutionInformation.FormRefnumInfoForRefnumWithAdditionalStringToSerialize(RefnumKind.DataValueReference, "1");
            }
            else if (refnumType.IsVIRefnum())
            {
                // VI refnums are described as an execution reference of the VirtualInstrument
                // class rather than through a RefnumKind.
                return RefnumNativeExecutionInformation.FormRefnumInfoForExecutionReference(ExecutionReferenceNativeClassId.VirtualInstrument);
            }
            else if (refnumType.IsGenericRefnum())
            {
                return RefnumNativeExecutionInformation.FormRefnumInfoForRefnum(RefnumKind.GenericRefnum);
            }

            // Reached only for types that HandlesRefnumType rejects.
            throw new System.ArgumentException("Cannot find NativeExecutionInformation for " + refnumType, nameof(refnumType));
        }
        #endregion
    }
}
