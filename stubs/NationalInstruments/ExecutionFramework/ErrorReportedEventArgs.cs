// Stand-in for the host framework's execution framework: a run met an error.
using System;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>A run met an error in <see cref="SourceExecutable"/> while <see cref="TopLevelExecutable"/> ran.</summary>
    public class ErrorReportedEventArgs : EventArgs
    {
        public ErrorReportedEventArgs(ITopLevelExecutable topLevelExecutable, ITopLevelExecutable sourceExecutable,
            string sourceIdentifier, int errorCode, string message)
        {
            TopLevelExecutable = topLevelExecutable;
            SourceExecutable = sourceExecutable;
            SourceIdentifier = sourceIdentifier;
            ErrorCode = errorCode;
            Message = message;
        }

        public ITopLevelExecutable TopLevelExecutable { get; }

        public ITopLevelExecutable SourceExecutable { get; }

        /// <summary>The node where the error happened.</summary>
        public string SourceIdentifier { get; }

        public int ErrorCode { get; }

        public string Message { get; }
    }
}
