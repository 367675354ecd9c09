// Stand-in for the host framework's IDataIOProvider: reads and writes data files of one typeset.
using System.Collections.Generic;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.DataManagement.IO
{
    /// <summary>
    /// Reads and writes data files: groups holding named data (channels) of a type, and
    /// properties of the file, its groups and its data. The host finds providers by MEF export
    /// with <see cref="DataTypesetMetadataAttribute"/> metadata.
    /// </summary>
    public interface IDataIOProvider
    {
        IDataIOSession NewSession(string filePath, FileOpenMode mode, PrecisionDateTime? timestamp);

        object ReadData(IDataIOSession session, string groupName, string dataName, NIType? dataType, long offset, long count, out bool endOfFile);

        void WriteData(IDataIOSession session, string groupName, string dataName, NIType dataType, object value);

        void RecordData(IDataIOSession session, string groupName, string dataName, NIType dataType, object value, bool firstWrite);

        void GetProperties(IDataIOSession session, string groupName, string dataName, string[] propNames, out string[] foundPropNames, out object[] propValues);

        void SetProperties(IDataIOSession session, string groupName, string dataName, string[] propNames, object[] propValues);

        void DeleteData(string filePath, string groupName, string dataName);

        void DeleteChannel(string filePath, string groupName, string channelName);

        void RenameData(IDataIOSession session, string groupName, string dataName, string newDataName);

        void RenameGroup(IDataIOSession session, string groupName, string newGroupName);

        NIType GetDataType(IDataIOSession session, string groupName, string dataName);

        int GetDimensionSize(IDataIOSession session, string groupName, string dataName);

        IEnumerable<string> GetGroups(IDataIOSession session);

        IEnumerable<string> GetDataItems(IDataIOSession session, string groupName);

        IEnumerable<string> GetChannels(IDataIOSession session, string groupName);

        IEnumerable<string> GetChannels(IDataIOSession session, string groupName, string dataName);
    }
}
