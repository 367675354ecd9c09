// Stand-in for the host framework's BuildSpec: how and by which target compiler an item is built.
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir
{
    public class BuildSpec
    {
        public BuildSpec(TargetCompiler targetCompiler)
        {
            TargetCompiler = targetCompiler;
        }

        public TargetCompiler TargetCompiler { get; }

        /// <summary>The editor name of what is built.</summary>
        public Linking.ExtendedQualifiedName OutputName { get; set; }
    }
}
