// Stand-in for the host framework's execution framework: an executable could not do what was asked.
using System;

namespace NationalInstruments.ExecutionFramework
{
    public class ExecutionException : Exception
    {
        public ExecutionException(string message)
            : base(message)
        {
        }
    }
}
