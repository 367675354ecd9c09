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

        /// <summary>The signature of <paramref name="dependency"/> that <paramref name="dependent"/> compiled against changed.</summary>
        public ObsoleteCompileSignatureException(SpecAndQName dependent, SpecAndQName dependency)
            : base("The signature of " + dependency + " changed while " + dependent + " compiled against it.")
        {
            Dependent = dependent;
            Dependency = dependency;
        }

        public SpecAndQName Dependent { get; }

        public SpecAndQName Dependency { get; }
    }
}
