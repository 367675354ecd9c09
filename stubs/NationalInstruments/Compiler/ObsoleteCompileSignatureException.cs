// Stand-in for the host framework's ObsoleteCompileSignatureException: a signature used by a compile changed; the compile restarts.
using System;

namespace NationalInstruments.Compiler
{
    public class ObsoleteCompileSignatureException : Exception
    {
        public ObsoleteCompileSignatureException()
            : base("A compile signature became obsolete during the compile.")
        {
        }
    }
}
