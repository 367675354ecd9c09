// Stand-in for the host framework's CompileHelper: names usable in compiled code.
using System;
using System.Linq;
using NationalInstruments.Core;

namespace NationalInstruments.Compiler
{
    public static class CompileHelper
    {
        /// <summary>The name with each character that is not a letter, digit or underscore replaced by an underscore.</summary>
        public static string ConvertToValidCompiledName(string name) =>
            new string((name ?? string.Empty).Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());

        /// <summary>
        /// Runs <paramref name="action"/> on the dispatcher's thread and waits for it; the action is
        /// told it was canceled (true) when <paramref name="isValid"/> answers false.
        /// </summary>
        public static void SynchronouslyHoldUiThreadCancelable(PlatformDispatcher dispatcher, Func<bool> isValid, Action<bool> action, string description) =>
            SynchronouslyDoOnUIThreadCancelable(dispatcher, isValid, action, description);

        /// <summary>As <see cref="SynchronouslyHoldUiThreadCancelable"/>.</summary>
        public static void SynchronouslyDoOnUIThreadCancelable(PlatformDispatcher dispatcher, Func<bool> isValid, Action<bool> action, string description)
        {
            dispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, () => action(!isValid()), description);
        }
    }
}
