// Stand-in for the host framework's failed-assertion exception.
using System;

namespace NationalInstruments.Core
{
    /// <summary>Thrown when a <see cref="Log.Assert"/> condition is false.</summary>
    public class AssertionFailedException : Exception
    {
        public AssertionFailedException(string message)
            : base(message)
        {
        }
    }
}
