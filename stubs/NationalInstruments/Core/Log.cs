// Stand-in for the host framework's log (NationalInstruments.Core.Log).
using System;
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    /// <summary>The host's log: asserts throw, reported errors are kept and written to stderr.</summary>
    public static class Log
    {
        private static readonly List<string> _reports = new List<string>();

        public static void Assert(uint tag, bool condition, string message)
        {
            if (!condition)
            {
                throw new AssertionFailedException($"Assertion {tag} failed: {message}");
            }
        }

        public static void ReportError(uint tag, string message) => Report(tag, message, null);

        public static void ReportError(uint tag, Exception exception) => Report(tag, null, exception);

        public static void ReportError(uint tag, Exception exception, string message) => Report(tag, message, exception);

        public static void ReportErrorInternal(uint tag, string message) => Report(tag, message, null);

        /// <summary>Reports the message <paramref name="format"/> with <paramref name="arguments"/> filled in.</summary>
        public static void ReportErrorInternal(uint tag, string format, params object[] arguments) =>
            Report(tag, string.Format(System.Globalization.CultureInfo.InvariantCulture, format, arguments), null);

        public static void ReportErrorInternal(uint tag, Exception exception) => Report(tag, null, exception);

        public static void ReportErrorInternal(uint tag, Exception exception, string message) => Report(tag, message, exception);

        private static void Report(uint tag, string message, Exception exception)
        {
            string text = $"error {tag}: {message}{(exception != null ? " (" + exception.GetType().Name + ": " + exception.Message + ")" : string.Empty)}";
            lock (_reports)
            {
                _reports.Add(text);
            }
            Console.Error.WriteLine(text);
        }
    }
}
