// Stand-in for the host framework's exception filter.
using System;
using System.Threading;

namespace NationalInstruments.Core
{
    /// <summary>Decides which exceptions code may catch.</summary>
    public static class ExceptionHelper
    {
        /// <summary>False for exceptions that must take the process down.</summary>
        public static bool ShouldExceptionBeCaught(Exception exception)
        {
            return !(exception is OutOfMemoryException || exception is StackOverflowException
                || exception is ThreadAbortException || exception is AccessViolationException);
        }
    }
}
