using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Defines the syntax checking features necessary for Implementing a Syntax and Type Checker in the NativeTargetCompiler.
    /// 
    /// Note that there is a plugin interface for compilation, code gen, and syntax checking still so you may see similarities
    /// between this interface and those.  No additional thought has been put into unifying these plugin interfaces.
    /// </summary>
    public interface ISyntaxCheckRules
    {
        /// <summary>
        /// The target kind this code generator targets.
        /// </summary>
        string TargetKind { get; }

        /// <summary>
        /// Test to see if the given type is a valid type in the environment that the code generator
        /// is targeting.
        /// </summary>
        /// <param name="type">type to check.</param>
        /// <returns>true if type is valid in the environment being checked (ie. RT, FPGA, ETc.).</returns>
        bool IsValidType(NIType type);

        /// <summary>
        /// Used to see if the method call to check is valid in the environment being targeted.
        /// </summary>
        void CheckMethodCallLibraryLoadable(MethodCall methodCall);

        /// <summary>
        /// Used to run more target specific node checking operations.
        /// </summary>
        void AdditionalCheck(Node node);
    }
}
