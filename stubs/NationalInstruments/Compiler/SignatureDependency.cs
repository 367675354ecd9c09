// Stand-in for the host framework's SignatureDependency: a type definition (class, typedef) a root depends on.
using NationalInstruments.DataTypes;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    public class SignatureDependency
    {
        public SignatureDependency(SpecAndQName specAndQName, NIType signature)
        {
            SpecAndQName = specAndQName;
            Signature = signature;
        }

        public SpecAndQName SpecAndQName { get; }

        public ExtendedQualifiedName Name => SpecAndQName.QualifiedName;

        public Dfir.BuildSpec BuildSpec => SpecAndQName.BuildSpec;

        /// <summary>Whether the dependent needs the dependency built and present to run (not only its signature).</summary>
        public bool RequireRunnable { get; set; }

        /// <summary>The type the dependency defines.</summary>
        public NIType Signature { get; }
    }
}
