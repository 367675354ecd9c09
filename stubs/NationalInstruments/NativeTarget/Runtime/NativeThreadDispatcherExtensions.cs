// Stand-in for the runtime engine's managed wrapper: queued engine calls whose error is logged.
using System;
using NationalInstruments.Core;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Queues an engine call on the engine's thread and logs the error code it returns.</summary>
    public static class NativeThreadDispatcherExtensions
    {
        public static void BeginInvokeLogMgErr(this PlatformDispatcher dispatcher, string functionName, Func<bool> validity, Func<MgErr> call)
        {
            dispatcher.BeginInvoke(validity, () => LogError(functionName, call()), functionName);
        }

        public static void BeginInvokeIfNecessaryLogMgErr(this PlatformDispatcher dispatcher, string functionName, Func<bool> validity, Func<MgErr> call)
        {
            dispatcher.BeginInvokeIfNecessary(validity, () => LogError(functionName, call()), functionName);
        }

        private static void LogError(string functionName, MgErr error)
        {
            if (error != MgErr.NoError)
            {
                Log.ReportError(0u, $"{functionName} returned error {(int)error}.");
            }
        }
    }
}
