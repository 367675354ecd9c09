// Stand-in for the host framework's CompileException: a compile failed.
using System;

namespace NationalInstruments.Compiler
{
    public class CompileException : Exception
    {
        public CompileException(string message)
            : base(message)
        {
        }

        public CompileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
