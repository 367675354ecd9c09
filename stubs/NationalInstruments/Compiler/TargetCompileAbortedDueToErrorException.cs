// Stand-in for the host framework's TargetCompileAbortedDueToErrorException: ends a compile that found errors.
using System;

namespace NationalInstruments.Compiler
{
    public class TargetCompileAbortedDueToErrorException : Exception
    {
        public TargetCompileAbortedDueToErrorException()
            : base("The target compile was aborted because of errors.")
        {
        }

        public TargetCompileAbortedDueToErrorException(string message)
            : base(message)
        {
        }

        public SpecAndQName SpecAndQName { get; private set; }

        public static void ThrowIt(SpecAndQName specAndQName) =>
            throw new TargetCompileAbortedDueToErrorException("The compile of " + specAndQName + " was aborted because of errors.") { SpecAndQName = specAndQName };
    }
}
