// Stand-in for the host framework's ProjectUnavailableException: the project is gone or closing.
using System;

namespace NationalInstruments.SourceModel
{
    public class ProjectUnavailableException : Exception
    {
        public ProjectUnavailableException(string message)
            : base(message)
        {
        }
    }
}
