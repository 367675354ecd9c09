using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NationalInstruments.Compiler;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Built package for License definitions LabVIEW application builder.
    /// </summary>
    [Serializable]
    internal class LicenseBuiltPackage : EmptyBuiltPackage
    {
        /// <summary>
        /// Not written by the serialization constructor, so a deserialized package reports false
        /// unless the base restores it.
        /// </summary>
        private bool _hasLicenseCheckRun;

        /// <summary>
        /// Creates an LicenseBuiltPackage
        /// </summary>
        /// <param name="identity">Specification and Qualified Name of the license DfirRoot giving rise to this package.</param>
        /// <param name="targetIdentity">Identity of the target on which the package is created.</param>
        /// <param name="dependencies">Built package dependencies of this package.</param>
        internal LicenseBuiltPackage(
            SpecAndQName identity,
            string targetIdentity,
            IEnumerable<SpecAndQName> dependencies)
            : base(identity, targetIdentity, dependencies)
        {
            // Set only by this constructor, so a package built here is always valid.
            _hasLicenseCheckRun = true;
        }

        /// <inheritdoc/>
        public override bool IsPackageValid
        {
            get
            {
                return _hasLicenseCheckRun;
            }
        }

        #region Serialization

        /// <summary>
        /// Constructor to recover itself from an instance previously serialized by GetObjectData.
        /// </summary>
        /// <param name="info">info</param>
        /// <param name="context">context</param>
        protected LicenseBuiltPackage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
