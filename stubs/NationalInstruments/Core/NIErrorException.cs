// Stand-in for the host framework's exception that carries an error code.
using System;

namespace NationalInstruments.Core
{
    /// <summary>An error with a numeric code, as the runtime engine reports it.</summary>
    public class NIErrorException : Exception
    {
        public NIErrorException(int errorCode, string description)
            : base($"Error {errorCode}: {description}")
        {
            ErrorCode = errorCode;
        }

        /// <summary>The error code.</summary>
        public int ErrorCode { get; }
    }
}
