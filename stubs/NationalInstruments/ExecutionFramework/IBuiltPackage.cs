// Stand-in for the host framework's IBuiltPackage: what a target compiler built for one item, ready to deploy.
using System.Collections.Generic;

namespace NationalInstruments.ExecutionFramework
{
    public interface IBuiltPackage
    {
        IRuntimeEntityIdentity RuntimeEntityIdentity { get; }

        /// <summary>Set by the compiler when the package goes into its package cache.</summary>
        BuiltPackageToken Token { get; set; }

        string TargetIdentity { get; }

        bool IsPackageValid { get; }

        byte[] GetBinary();

        IEnumerable<IRuntimeEntityIdentity> GetDependencies();
    }
}
