using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// contract for a built package
    /// </summary>
    public interface INativeBuiltPackage : IBuiltPackage
    {
        /// <summary>
        /// gets the compiler version
        /// </summary>
        uint CompilerVersion
        {
            // Get-only, so code holding a built package can read the compiler version but never
            // set it.
            get;
        }

        /// <summary>
        /// gets the object type
        /// </summary>
        ObjectTypeInExecutionSystem ObjType
        {
            get;
        }
    }
}
