// Stand-in for the host framework's CompileCanceledException.
using System;

namespace NationalInstruments.Compiler
{
    public class CompileCanceledException : OperationCanceledException
    {
        public CompileCanceledException()
            : base("The compile was cancelled.")
        {
        }

        public static void ThrowIt() => throw new CompileCanceledException();
    }
}
