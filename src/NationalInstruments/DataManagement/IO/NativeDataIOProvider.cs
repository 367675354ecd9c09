using System;
using System.IO;
using System.Linq;
using System.ComponentModel.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.DataManagement.IO;

namespace NationalInstruments.DataManagement.IO
{
    /// <summary>
    /// Provides a way to get a DataIOProvider to read and write data for the diagram.
    /// </summary>
    [Export(typeof(IDataIOProvider))]
    [DataTypesetMetadata(Typeset = "LVTDMS", Weight = 0.5)]
    public class NativeDataIOProvider : IDataIOProvider, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Bit flags passed to the native layer as the attribute word of each call; values are
        /// powers of two so they can be OR-combined, with None meaning no flag set.
        /// </summary>
        static class DataAttribute
        {
            public const uint None = 0u;
            public const uint AppendValue = 1u;
            public const uint NewValue = 2u;
            /// <summary>
            /// Set when data names are to be read as channel names rather than data value names;
            /// InitializeSessionAttributes starts every session call from this flag or None.
            /// </summary>
            public const uint IsNotData = 4u;
        }

        NativeDataInterop _nativeDataInterop;

        /// <summary>
        /// Get or set the ICompositionHost. 
        /// </summary>
        [Import]
        public ICompositionHost Host { get; set; }

        /// <summary>
        /// Once imports have been satisfied, initialize the data IO provider.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The interop cannot be built in the constructor because Host is only assigned by MEF
            // import; every other member depends on this having run first.
            _nativeDataInterop = new NativeDataInterop(Host.GetSharedExportedValue<IJsonTypeSerialization>());
        }

        /// <summary>
        /// Creates a new DataIOSession at the given timestamp
        /// </summary>
        /// <param name="filePath">Path to file to operate on.  An empty string indicates
        /// a temporary in-memory file.</param>
        /// <param name="mode">Mode to open the file in</param>
        /// <param name="timestamp">Timestamp to tag all data with.  May be null, to
        /// indicate that the current time should be used as timestamp</param>
        public IDataIOSession NewSession(string filePath, FileOpenMode mode, PrecisionDateTime? timestamp)
        {
            uint refNum;
            // The path is made long-path compatible before it reaches native code, but the session
            // keeps the caller's unmodified path.
            var result = _nativeDataInterop.OpenData(LongPath.EnsureLongPathCompatible(filePath), mode, timestamp, out refNum);

            if (result != MgErr.NoError)
            {
                // These two codes are mapped to standard .NET exceptions so callers can catch them
                // by type; any other nonzero code becomes an NIErrorException.
                if (result == MgErr.DataIONativeFileOpenFailed)
                {
                    throw new UnauthorizedAccessException("Unable to open file");
                }
                if (result == MgErr.InvalidFile)
                {
                    throw new System.IO.FileNotFoundException();
                }

                ThrowIfError(result);
            }

            // The session owns refNum from here on and closes it through CloseData when disposed.
            return new NativeDataIOSession(refNum, this, filePath);
        }

        /// <summary>
        /// Reads data from the session into a LabVIEW DataValueReference
        /// </summary>
        public object ReadData(IDataIOSession session, string groupName, string dataName, NIType? dataType, long offset, long count, out bool endOfFile)
        {
            // A session from another provider makes nativeSession null, so the RefNum access below
            // throws NullReferenceException rather than a cast error.
            var nativeSession = session as NativeDataIOSession;
            object value;
            var attributes = InitializeSessionAttributes(session);

            // offset and count select a range of elements within the data; endOfFile is reported
            // by the native read and returned to the caller unchanged.
            var result = _nativeDataInterop.ReadData(nativeSession.RefNum, groupName, dataName, dataType, offset, count, attributes, out value, out endOfFile);

            ThrowIfError(result);
            return value;
        }

        /// <summary>
        /// Writes data to a given file and group for a LabVIEW DataValueReference
        /// </summary>
        public void WriteData(IDataIOSession session, string groupName, string dataName, NIType dataType, object value)
        {
            var nativeSession = session as NativeDataIOSession;
            var attributes = InitializeSessionAttributes(session);

            var result = _nativeDataInterop.WriteData(nativeSession.RefNum, groupName, dataName, dataType, value, attributes);

            ThrowIfError(result);
        }

        /// <summary>
        /// Write data to a given file and group for a LabVIEW DataValueReference.
        /// An additional parameter indicates if this should be the first value in
        /// the data set. This resets the data properties in the channel.
        /// </summary>
        /// <param name="session">Valid open session</param>
        /// <param name="groupName">Group to write this channel to</param>
        /// <param name="dataName">Name of the channel to write</param>
        /// <param name="dataType">NIType of the value being written</param>
        /// <param name="value">Value to write</param>
        /// <param name="firstWrite">Indicates if this should be the first value for new data.
        /// If true, a new value is added that will reset all data properties in the channel.
        /// MUST be true the first time a new cluster type segment is written.</param>
        public void RecordData(IDataIOSession session, string groupName, string dataName, NIType dataType, object value, bool firstWrite)
        {
            var nativeSession = session as NativeDataIOSession;
            var attributes = InitializeSessionAttributes(session);

            // firstWrite parameter indicates if this is the first written record to
            // a new channel and should create new metadata
            if (firstWrite)
            {
                // NewValue makes the native side start fresh metadata for the data, so it is
                // required the first time a new cluster type segment is written.
                attributes |= DataAttribute.NewValue;
            }
            else
            {
                // AppendValue adds to the existing data and keeps its current properties, so the
                // type written must agree with what is already there.
                attributes |= DataAttribute.AppendValue;
            }

            // The flag chosen above is OR-ed onto the session's IsNotData bit, so recording
            // honours TreatDataNamesAsChannelNames too.
            var result = _nativeDataInterop.WriteData(nativeSession.RefNum, groupName, dataName, dataType, value, attributes);

            ThrowIfError(result);
        }

        /// <summary>
        /// Reads properties
        /// </summary>
        public void GetProperties(IDataIOSession session, string groupName, string dataName, string[] propNames, out string[] foundPropNames, out object[] propValues)
        {
            var nativeSession = session as NativeDataIOSession;
            var attributes = InitializeSessionAttributes(session);

            var result = _nativeDataInterop.GetDataProperties(nativeSession.RefNum, groupName, dataName, propNames, attributes, out foundPropNames, out propValues);
            ThrowIfError(result);
        }

        /// <summary>
        /// Writes Properties
        /// </summary>
        public void SetProperties(IDataIOSession session, string groupName, string dataName, string[] propNames, object[] propValues)
        {
            var nativeSession = session as NativeDataIOSession;
            var attributes = InitializeSessionAttributes(session);

            var result = _nativeDataInterop.SetDataProperties(nativeSession.RefNum, groupName, dataName, propNames, propValues, attributes);
            ThrowIfError(result);
        }

        /// <summary>
        /// Deletes a group or channel from a TDMS file.
        /// </summary>
        /// <remarks>If groupName is null, will delete given group</remarks>
        public void DeleteData(string filePath, string groupName, string dataName)
        {
            // Deletion works on a path rather than a session, so it does not need an open refNum.
            filePath = LongPath.EnsureLongPathCompatible(filePath); 
            var result = _nativeDataInterop.DeleteData(filePath, groupName, dataName, DataAttribute.None);

            switch (result)
            {
                case MgErr.NoError:
                // An empty file has nothing to delete, so it is treated as success instead of
                // raising an error.
                case MgErr.TDMSFileEmpty: //empty file, nothing deleted from it. It's still technically not an error though, it's valid
                    break;
                // This code gets its own message because native deletion cannot be performed on
                // this kind of file and the user must copy the data instead.
                case MgErr.DataIONativeFileDeleteNotAllowed:
                    throw new NotSupportedException("This file was created using the TDMS streaming option from DAQmx. " +
                                                    "These types of files cannot be deleted from. Instead, copy all data you want to keep to a new file, " +
                                                    "and use that file as the new file.");
                default:
                    ThrowIfError(result);
                    break;
            }
            
        }

        /// <summary>
        /// Deletes a channel from a TDMS file. Treats the given source name as a channel name instead
        /// of a group name. Thus, only data value references that start with the groupName (even if 
        /// the groupName is null) will be deleted
        /// </summary>
        public void DeleteChannel(string filePath, string groupName , string channelName)
        {
            filePath = LongPath.EnsureLongPathCompatible(filePath);
            // IsNotData makes the native side treat dataName as a channel name, matching on
            // groupName even when that is null.
            var result = _nativeDataInterop.DeleteData(filePath, groupName, channelName, DataAttribute.IsNotData);

            ThrowIfError(result);
        }

        /// <summary>
        /// Rename a given channel of data
        /// </summary>
        public void RenameData(IDataIOSession session, String groupName, String dataName, String newDataName)
        {
            var nativeSession = session as NativeDataIOSession;
            var attributes = InitializeSessionAttributes(session);

            var result = _nativeDataInterop.RenameData(nativeSession.RefNum, groupName, dataName,  newDataName, attributes);
            ThrowIfError(result);
        }

        /// <summary>
        /// Rename a group
        /// </summary>
        public void RenameGroup(IDataIOSession session, String groupName, String newGroupName)
        {
            var nativeSession = session as NativeDataIOSession;

            // Group renames always pass None, because the session's channel-name setting only
            // affects data names.
            var result = _nativeDataInterop.RenameGroup(nativeSession.RefNum, groupName, newGroupName, DataAttribute.None);
            ThrowIfError(result);
        }

        /// <summary>
        /// Retrieves the data type of a channel
        /// </summary>
        public NIType GetDataType(IDataIOSession session, string groupName, string dataName)
        {
            var nativeSession = session as NativeDataIOSession;
            NIType dataType;
            var attributes = InitializeSessionAttributes(session);

            var result = _nativeDataInterop.GetDataType(nativeSession.RefNum, groupName, dataName, attributes, out dataType);
            ThrowIfError(result);
            return dataType;
        }

        /// <summary>
        /// The number of elements in the array passed in, will be truncated to an int...
        /// </summary>
        public int GetDimensionSize(IDataIOSession session, string groupName, string dataName)
        {
            var nativeSession = session as NativeDataIOSession;
            long dimensionSize;
            var result = _nativeDataInterop.GetDimensionSize(nativeSession.RefNum, groupName, dataName, out dimensionSize);
            ThrowIfError(result);
            // The cast truncates without a check; a size above int.MaxValue wraps, so a value such
            // as 3000000000 comes back negative.
            return (int) dimensionSize;
        }
        
        /// <summary>
        /// Retrieves all the groups in the file
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetGroups(IDataIOSession session)
        {
            var nativeSession = session as NativeDataIOSession;
            string[] contents;
            // Null group and data names ask for the top level, so the result lists group names; it
            // may be null, unlike GetDataItems.
            var result = _nativeDataInterop.ListContents(nativeSession.RefNum, null, null, DataAttribute.None, out contents);
            ThrowIfError(result);
            return contents;
        }

        /// <summary>
        /// Retrieves all the channels in a group
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetDataItems(IDataIOSession session, string groupName)
        {
            var nativeSession = session as NativeDataIOSession;
            string[] contents;
            var result = _nativeDataInterop.ListContents(nativeSession.RefNum, groupName, null, DataAttribute.None, out contents);
            ThrowIfError(result);
            // The native list can come back null for an empty group; callers get an empty sequence
            // instead of null.
            return contents ?? Enumerable.Empty<string>();
        }
        /// <summary>
        /// Retrieves all the channels in a group
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetChannels(IDataIOSession session, string groupName)
        {
            var nativeSession = session as NativeDataIOSession;
            string[] contents;
            // Unlike GetDataItems, this always passes IsNotData whatever the session setting is,
            // and it may return null.
            var result = _nativeDataInterop.ListContents(nativeSession.RefNum, groupName, null, DataAttribute.IsNotData, out contents);
            ThrowIfError(result);
            return contents;
        }
        /// <summary>
        /// Retrieves Data lives under a specific name
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetChannels(IDataIOSession session, string groupName, string dataName)
        {
            var nativeSession = session as NativeDataIOSession;
            string[] contents;
            var result = _nativeDataInterop.ListContents(nativeSession.RefNum, groupName, dataName, DataAttribute.None, out contents);
            ThrowIfError(result);
            return contents;
        }

        /// <summary>
        /// Closes this TDMS data file, and frees up the refNum
        /// </summary>
        public void CloseData(uint refNum)
        {
            _nativeDataInterop.CloseData(refNum);
        }

        static uint InitializeSessionAttributes(IDataIOSession session)
        {
            // Only this flag is taken from the session; callers OR further flags such as NewValue
            // or AppendValue onto the result.
            if (!session.TreatDataNamesAsChannelNames)
            {
                return DataAttribute.None;
            }
            
            return DataAttribute.IsNotData;
        }

        void ThrowIfError(MgErr err)
        {
            if (err != MgErr.NoError)
            {
                // Native codes are translated through the error database so the exception keeps
                // the numeric code and a readable message.
                string description = ErrorDatabase.GetDescription((int) err);
                throw new NIErrorException((int) err, description);
            }
        }
    }
}
