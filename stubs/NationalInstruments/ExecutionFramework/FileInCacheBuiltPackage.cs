// Stand-in for the host framework's FileInCacheBuiltPackage: a file's contents, kept in the build, written to the target on deploy.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NationalInstruments.ExecutionFramework
{
    public class FileInCacheBuiltPackage : IBuiltPackage
    {
        private readonly byte[] _contents;

        public IRuntimeEntityIdentity RuntimeEntityIdentity { get; }

        public BuiltPackageToken Token { get; set; }

        public string TargetIdentity { get; }

        public bool IsPackageValid => true;

        /// <summary>Where the deploy writes the file.</summary>
        public string TargetFilePath { get; }

        /// <summary>Writes the contents at <see cref="TargetFilePath"/>, making its directory.</summary>
        public void WriteTargetFile()
        {
            var directory = Path.GetDirectoryName(TargetFilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllBytes(TargetFilePath, _contents);
        }

        public byte[] GetBinary() => _contents;

        public IEnumerable<IRuntimeEntityIdentity> GetDependencies() => Enumerable.Empty<IRuntimeEntityIdentity>();
    }
}
