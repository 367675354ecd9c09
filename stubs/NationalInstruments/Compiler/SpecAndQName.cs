// Stand-in for the host framework's SpecAndQName: a build spec and the name of the item built with it.
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    public class SpecAndQName
    {
        public SpecAndQName(BuildSpec buildSpec, ExtendedQualifiedName qualifiedName)
        {
            BuildSpec = buildSpec;
            QualifiedName = qualifiedName;
        }

        public BuildSpec BuildSpec { get; }

        public ExtendedQualifiedName QualifiedName { get; }

        public override string ToString() => QualifiedName?.ToString() ?? string.Empty;
    }
}
