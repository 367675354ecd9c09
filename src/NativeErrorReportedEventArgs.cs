using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// A run on the local target met an error: the VI that ran, the VI and node where the error
    /// happened, and the engine's error code and message.
    /// </summary>
    public class NativeErrorReportedEventArgs : ErrorReportedEventArgs
    {
        /// <summary>
        /// Creates the event arguments of a run-time error.
        /// </summary>
        /// <param name="topLevelExecutable">The VI that ran.</param>
        /// <param name="sourceExecutable">The VI where the error happened.</param>
        /// <param name="sourceId">The node where the error happened.</param>
        /// <param name="errorCode">The engine's error code.</param>
        /// <param name="message">The engine's message.</param>
        public NativeErrorReportedEventArgs(LocalNativeExecutableFunction topLevelExecutable, LocalNativeExecutableFunction sourceExecutable, string sourceId, MgErr errorCode, string message)
            : base(topLevelExecutable, sourceExecutable, sourceId, (int)errorCode, message)
        {
            NativeErrorCode = errorCode;
        }

        /// <summary>
        /// The engine's error code.
        /// </summary>
        public MgErr NativeErrorCode { get; }
    }
}
