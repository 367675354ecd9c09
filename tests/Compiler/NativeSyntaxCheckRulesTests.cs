using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Compiler;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    public class NativeSyntaxCheckRulesTests
    {
        [Fact]
        public void ExtendedPrecision_IsRejected_AlsoInsideClustersAndArrays()
        {
            // The kind names the native desktop compiler.
            var rules = new NativeSyntaxCheckRules(NativeTargetCompilerKind);
            var extended = PFTypes.Extended;

            // A cluster of double and string passes. Extended precision fails alone, as a cluster
            // field and as an array element.
            Assert.True(rules.IsValidType(PFTypes.Factory.DefineCluster().DefineField(PFTypes.Double, "d").DefineField(PFTypes.String, "s").CreateType()));
            Assert.False(rules.IsValidType(extended));
            Assert.False(rules.IsValidType(PFTypes.Factory.DefineCluster().DefineField(PFTypes.Int32, "i").DefineField(extended, "x").CreateType()));
            Assert.False(rules.IsValidType(extended.MakeArray(1)));
        }

        private const string NativeTargetCompilerKind = "NationalInstruments.Target.NativeDesktop";
    }
}
