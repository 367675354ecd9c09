// Stand-in for the host framework's FileOpenMode: how a data file is opened.
namespace NationalInstruments.DataManagement.IO
{
    /// <summary>How a data session opens the file at its path.</summary>
    public enum FileOpenMode : short
    {
        /// <summary>Opens an existing file for reading and writing; fails when it is missing.</summary>
        Open = 0,

        /// <summary>Opens the file, creating an empty one when it is missing.</summary>
        OpenOrCreate = 1,

        /// <summary>Creates an empty file, replacing any file at the path.</summary>
        CreateOrReplace = 2,

        /// <summary>Creates an empty file; fails when a file is already there.</summary>
        Create = 3,

        /// <summary>Replaces an existing file with an empty one; fails when it is missing.</summary>
        Replace = 4,

        /// <summary>Opens an existing file for reading only; fails when it is missing.</summary>
        OpenReadOnly = 5,
    }
}
