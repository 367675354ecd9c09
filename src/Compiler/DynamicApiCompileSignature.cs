using System;
using System.Linq;
using System.Runtime.Serialization;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// The compile signature used by the dynamic API compile handler. It holds only the name of the
    /// dynamic API, so a predicted signature and a compiled one are equal.
    /// </summary>
    [Serializable]
    internal sealed class DynamicApiCompileSignature : CompileSignature
    {
        /// <summary>
        /// Creates a new dynamic API compile signature.
        /// </summary>
        /// <param name="dynamicApiName">The name of the dynamic API for this compile signature.</param>
        internal DynamicApiCompileSignature(ExtendedQualifiedName dynamicApiName) : base(
            dynamicApiName,
            Enumerable.Empty<CompileSignatureParameter>(),
            Reentrancy.NotReentrant,
            false,
            false,
            ThreadAffinity.Standard,
            false,
            false,
            ExecutionPriority.Default,
            System.Runtime.InteropServices.CallingConvention.StdCall)
        {
        }

        #region Serialization

        /// <summary>
        /// Constructor to recover itself from an instance previously serialized by GetObjectData.
        /// </summary>
        /// <param name="info">info</param>
        /// <param name="context">context</param>
        private DynamicApiCompileSignature(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
