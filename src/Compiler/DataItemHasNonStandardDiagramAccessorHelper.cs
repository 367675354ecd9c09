using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Class for reading/writing a named sparse bool attribute on DataItems,
    /// indicating whether the DataItem should have a DataItem for Reading/Writing.
    /// </summary>
    public static class DataItemHasNonStandardDiagramAccessorHelper
    {
        /// <summary>
        /// Sparse attribute: data items that were never set read as false.
        /// </summary>
        private readonly static AttributeDescriptor _tokenName = new AttributeDescriptor("NationalInstruments.NativeTarget.Compiler.DataItemHasNonStandardDiagramAccessor", true);

        /// <summary>
        /// Test if DataItem has non-standard Diagram Accessor.
        /// </summary>
        public static bool GetDataItemHasNonStandardDiagramAccessor(this DataItem dataItem)
        {
            // Checks that the token exists first, so a plain read does not create the token on the
            // root.
            return dataItem.DfirRoot.HasNamedBaseAttributeToken(_tokenName) && dataItem.DfirRoot.GetOrCreateNamedSparseAttributeToken<bool>(_tokenName).GetAttribute(dataItem);
        }

        /// <summary>
        /// Marks DataItem has non-standard Diagram Accessor.
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="value"></param>
        public static void SetDataItemHasNonStandardDiagramAccessor(this DataItem dataItem, bool value) 
        {
            // Writing always creates the token on the DfirRoot if it is not there yet.
            dataItem.DfirRoot.GetOrCreateNamedSparseAttributeToken<bool>(_tokenName).SetAttribute(dataItem, value);
        }
    }
}
