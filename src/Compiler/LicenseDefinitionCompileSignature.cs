using System;
using System.Linq;
using System.Runtime.Serialization;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// The compile signature used by the license definition compile handler.
    /// </summary>
    [Serializable]
    internal sealed class LicenseDefinitionCompileSignature : CompileSignature
    {
        /// <summary>
        /// Creates a new license definition compile signature.
        /// </summary>
        /// <param name="licenseDefinitionName">The name of the license definition for this compile signature.</param>
        internal LicenseDefinitionCompileSignature(ExtendedQualifiedName licenseDefinitionName) : base(
            licenseDefinitionName,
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
        private LicenseDefinitionCompileSignature(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
