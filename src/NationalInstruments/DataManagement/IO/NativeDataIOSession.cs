using System;

namespace NationalInstruments.DataManagement.IO
{
    /// <summary>
    /// Wraps up a native TDMS session reference and a DataIOProvider in a .NET type
    /// </summary>
    class NativeDataIOSession : IDataIOSession, IDisposable
    {
        /// <summary>
        /// The concrete provider type is kept because Dispose needs CloseData, which is not reached
        /// through IDataIOProvider.
        /// </summary>
        readonly NativeDataIOProvider _provider;

        /// <summary>
        /// Creates a new session around the given native refnum
        /// </summary>
        public NativeDataIOSession(uint refNum, NativeDataIOProvider provider, string filePath)
        {
            RefNum = refNum;
            _provider = provider;
            FilePath = filePath;
        }
        
        /// <summary>
        /// Native TDMS RefNum associated with the file, and
        /// alias for use in LabVIEW diagram.
        /// </summary>
        public uint RefNum { get; private set; }

        /// <summary>
        /// Terminates this session. Once Terminated, cannot be
        /// re-opened.
        /// </summary>
        public void Dispose()
        {
            // Zero marks a session that is already closed, so disposing twice closes the native
            // refnum only once.
            if (RefNum != 0)
            {
                _provider.CloseData(RefNum);
                // After the reset, provider calls pass refnum 0 to native code and fail there, so
                // a disposed session cannot be reused.
                RefNum = 0;
            }
        }

        /// <summary>
        /// Provider which created this session
        /// </summary>
        public IDataIOProvider IOProvider
        {
            get { return _provider; }
        }

        /// <summary>
        /// Path to TDMS file associated with this session, may be an empty string
        /// to indicate a temporary in-memory file.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Indicates that data names are treated as channel names in the TDMS file.
        /// </summary>
        public bool TreatDataNamesAsChannelNames { get; set; }
    }

}
