using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Used to expose access to an existing populated ClassRuntimeNameMapping
    /// </summary>
    public interface ISignatureWithClassRuntimeNameMapping
    {
        /// <summary>
        /// Gets the class name to runtime name mapping of the signature.
        /// </summary>
        ICopyOnlyClassRuntimeNameMapping SignatureClassRuntimeNameMapping { get; }
    }
}
