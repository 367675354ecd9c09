// Stand-in for the host framework's IDataIOSession: an open data file of a data IO provider.
namespace NationalInstruments.DataManagement.IO
{
    /// <summary>An open data file, made by <see cref="IDataIOProvider.NewSession"/>; disposing it closes the file.</summary>
    public interface IDataIOSession
    {
        /// <summary>The provider that made this session.</summary>
        IDataIOProvider IOProvider { get; }

        /// <summary>The file's path; empty for a file held in memory only.</summary>
        string FilePath { get; }

        /// <summary>True when data names are channel names of the file.</summary>
        bool TreatDataNamesAsChannelNames { get; set; }
    }
}
