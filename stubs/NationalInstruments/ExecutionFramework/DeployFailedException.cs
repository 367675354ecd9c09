// Stand-in for the host framework's execution framework: a deploy to a target failed.
using System;

namespace NationalInstruments.ExecutionFramework
{
    public class DeployFailedException : Exception
    {
        public DeployFailedException(string message)
            : base(message)
        {
        }

        public DeployFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
