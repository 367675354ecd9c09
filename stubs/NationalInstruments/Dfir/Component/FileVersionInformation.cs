// Stand-in for the host framework's FileVersionInformation: the version resource fields of a built file.
using System;

namespace NationalInstruments.Dfir.Component
{
    public class FileVersionInformation
    {
        public Version FileVersion { get; set; } = new Version(1, 0, 0, 0);

        public string CompanyName { get; set; } = string.Empty;

        public string FileDescription { get; set; } = string.Empty;

        public string LegalCopyright { get; set; } = string.Empty;

        public string OriginalFileName { get; set; } = string.Empty;

        public string ProductName { get; set; } = string.Empty;
    }
}
