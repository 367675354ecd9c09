// Stand-in for the host framework's marker of method types that are not compiled from source (their
// calls are made by name, not through a compiled callee).
namespace NationalInstruments.DataTypes
{
    public static class MocCompilerAttributeExtensions
    {
        public const string DoesNotImplementMocCompilerAttributeName = "NI.DoesNotImplementMocCompiler";

        public static bool DoesNotImplementMocCompilerAttribute(this NIType methodType) =>
            methodType.TryGetAttributeValue(DoesNotImplementMocCompilerAttributeName) != null;

        public static NIType AddDoesNotImplementMocCompilerAttribute(this NIType methodType) =>
            methodType.WithAttribute(DoesNotImplementMocCompilerAttributeName, true);
    }
}
