using System;
using System.Collections.Generic;
using NationalInstruments.Compiler;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// The Native versions of SelfDeployingBuiltPackage.
    /// </summary>
    [Serializable]
    public abstract class SelfDeployingBuiltPackage : IBuiltPackage
    {
        /// <summary>
        /// Returned by RuntimeEntityIdentity and never changed after construction.
        /// </summary>
        readonly SpecAndQName _identity;

        /// <summary>
        /// Prepares the package for execution. Specifies the InitialSuspend OS signal for user tasks.
        /// </summary>
        public abstract void Deploy(NativeExecutionTarget target);

        /// <summary>
        /// Unloads the package from the target. Unsubscribes to OS callbacks for user events.
        /// </summary>
        public abstract void Unload(NativeExecutionTarget target);

        /// <summary>Constructor</summary>
        /// <param name="identity">SpecAndQName from the NativeExecutable, which includes target specification build result from the executable</param>
        /// <param name="targetIdentity">TargetIdentity of the NativeTargetFamilyBase build us</param>
        protected SelfDeployingBuiltPackage(SpecAndQName identity, string targetIdentity)
        {
            _identity = identity;
            TargetIdentity = targetIdentity;
        }

        /// <summary>
        /// Parameters that uniquely identify the entity from which this package
        /// was built.
        /// </summary>
        public IRuntimeEntityIdentity RuntimeEntityIdentity
        {
            get { return _identity; }
        }

        /// <summary>
        /// Specifies the TargetIdentity of the NativeExecutionTarget that was used to build this package
        /// </summary>
        public string TargetIdentity { get; private set; }

        /// <summary>
        /// Uniquely identifies the SelfDeployingBuiltPackage by its target identity and binary contents.
        /// </summary>
        public BuiltPackageToken Token { get; set; }

        /// <summary>
        /// Not supported for self deploying packages; always throws an InvalidOperationException.
        /// </summary>
        public byte[] GetBinary()
        {
            // A self-deploying package has no binary image to transfer; it loads itself through
            // Deploy and Unload instead.
            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Returns a IEnumerable of IRuntimeEntityIdentity objects which this built package
        /// depends on.
        /// </summary>
        /// <returns>A IEnumerable of IRuntimeEntityIdentity objects.</returns>
        public virtual IEnumerable<IRuntimeEntityIdentity> GetDependencies()
        {
            // Reports no dependencies unless a derived package overrides this.
            yield break;
        }

        /// <summary>
        /// Indicates whether the package is valid.
        /// </summary>
        public bool IsPackageValid
        {
            // Always true for every self-deploying package.
            get { return true; }
        }
    }
}
