namespace NationalInstruments.DataManagement.IO
{
    /// <summary>
    /// session attributes that indicates if implicit attributes should be written
    /// </summary>
    internal static class SessionAttributes
    {
        /// <summary>
        /// do not write implicit attributes
        /// </summary>
        public const uint DoNotWriteImplicitProperties = 0x00000001;

        /// <summary>
        /// when this bit is set, data type is written into "DataTypeString" instead of "DataType"
        /// </summary>
        public const uint UseVectorTypeForDataTypeProperty = 0x00000002;

        /// <summary>
        /// Says to not include the data layer. Used for the VI Analyzer to reduce time.
        /// </summary>
        public const uint IgnoreDataLayer = 0x00000004;
    }
}
