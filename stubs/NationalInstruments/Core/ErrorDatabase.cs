// Stand-in for the host framework's error database: the text of an error code.
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    /// <summary>Looks up the description of an error code.</summary>
    public static class ErrorDatabase
    {
        private static readonly Dictionary<int, string> _descriptions = new Dictionary<int, string>
        {
            { 1, "An input parameter is invalid." },
            { 7, "File not found." },
            { 8, "The file is not a valid data file or could not be found." },
            { 2500, "The data file could not be opened." },
            { 2501, "Data cannot be deleted from this data file." },
            { 2502, "The data file is empty." },
            { 2503, "A file already exists at the path." },
            { 2504, "The data file is open for reading only." },
            { 2505, "The group or data does not exist in the data file." },
            { 2506, "A group or data of that name already exists in the data file." },
            { 2507, "The type does not match the type of the data in the data file." },
        };

        /// <summary>The description of <paramref name="errorCode"/>; a generic text for a code not in the database.</summary>
        public static string GetDescription(int errorCode)
        {
            return _descriptions.TryGetValue(errorCode, out var description) ? description : $"Unknown error {errorCode}.";
        }
    }
}
