// Stand-in for the host framework's FileOnDiskBuiltPackage: a file to copy to the target on deploy.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NationalInstruments.ExecutionFramework
{
    public class FileOnDiskBuiltPackage : IBuiltPackage
    {
        public FileOnDiskBuiltPackage(IRuntimeEntityIdentity identity, string targetIdentity, string sourceFilePath, string targetFilePath)
        {
            RuntimeEntityIdentity = identity;
            TargetIdentity = targetIdentity;
            SourceFilePath = sourceFilePath;
            TargetFilePath = targetFilePath;
        }

        public IRuntimeEntityIdentity RuntimeEntityIdentity { get; }

        public BuiltPackageToken Token { get; set; }

        public string TargetIdentity { get; }

        public bool IsPackageValid => true;

        /// <summary>The file to copy.</summary>
        public string SourceFilePath { get; }

        /// <summary>Where the deploy copies it.</summary>
        public string TargetFilePath { get; }

        public byte[] GetBinary() => File.ReadAllBytes(SourceFilePath);

        public IEnumerable<IRuntimeEntityIdentity> GetDependencies() => Enumerable.Empty<IRuntimeEntityIdentity>();
    }
}
