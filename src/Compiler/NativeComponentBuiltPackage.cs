using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Represents the runtime object of a component as returned by the compiler.
    /// </summary>
    [Serializable]
    public class NativeComponentBuiltPackage : INativeBuiltPackage, ISerializable, IEquatable<NativeComponentBuiltPackage>
    {
        /// <summary>
        /// This is assigned only in the constructors. The public constructor stores a list copy, so
        /// later changes to the caller's sequence are not seen.
        /// </summary>
        private IEnumerable<SpecAndQName> _dependencies;

        /// <summary>
        /// NativeComponentBuiltPackage Constructor
        /// </summary>
        /// <param name="identity">NativeComponentBuiltPackage identity</param>
        /// <param name="targetIdentity">Target name for the NativeComponentBuiltPackage</param>
        /// <param name="absoluteDirectoryForComponent">Absolute path to the component directory</param>
        /// <param name="relativePathsForFiles">Paths to the files under the component directory that should be copied along with it to a new location</param>
        /// <param name="compilerVersion">NativeComponentBuiltPackage compiler version</param>
        /// <param name="dependencies">NativeComponentBuiltPackage dependencies</param>
        public NativeComponentBuiltPackage(SpecAndQName identity, QualifiedName targetIdentity, string absoluteDirectoryForComponent, IEnumerable<string> relativePathsForFiles, uint compilerVersion, IEnumerable<SpecAndQName> dependencies)
        {
            RuntimeEntityIdentity = identity;
            // The target is stored in its encoded string form.
            TargetIdentity = targetIdentity.ToEncodedString();
            AbsoluteDirectoryForComponent = absoluteDirectoryForComponent;
            // ToList takes a snapshot of the paths. A null argument throws here, at construction.
            RelativePathsForFiles = relativePathsForFiles.ToList();
            CompilerVersion = compilerVersion;
            _dependencies = dependencies.ToList();
        }

        /// <summary>
        /// The absolute directory corresponding to the component
        /// </summary>
        public string AbsoluteDirectoryForComponent { get; }

        /// <summary>
        /// The relative paths for the files that should be copied to the new location. Paths should be relative to AbsoluteDirectoryForComponent.
        /// </summary>
        public IEnumerable<string> RelativePathsForFiles { get; }

        /// <summary>
        /// Retrieves the binary associated with the BuiltPackage
        /// </summary>
        /// <returns>A serialized byte[] for this object.</returns>
        public byte[] GetBinary()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the dependencies of the RuntimeEntity branch.
        /// </summary>
        /// <returns>Dependencies as an enumeration of IRuntimeEntityIdentity objects</returns>
        public IEnumerable<IRuntimeEntityIdentity> GetDependencies()
        {
            // Each element is cast to IRuntimeEntityIdentity as the sequence is enumerated.
            return _dependencies.Cast<IRuntimeEntityIdentity>();
        }

        /// <summary>
        /// The built package identity of the RuntimeEntityInfo
        /// </summary>
        public IRuntimeEntityIdentity RuntimeEntityIdentity { get; }

        /// <summary>
        /// Token associated with any external dependencies of the underlying RuntimeEntity (default is null)
        /// </summary>
        public BuiltPackageToken Token { get; set; }

        /// <summary>
        /// Target VI server name.
        /// </summary>
        public string TargetIdentity { get; }

        /// <summary>
        /// Compiler version this package was built with.
        /// </summary>
        public uint CompilerVersion { get; }
 
        /// <summary>
        /// actual type of variant object stored in Target. Needed for correct stash conversion to IProductBuiltPackage.
        /// </summary>
        public ObjectTypeInExecutionSystem ObjType => ObjectTypeInExecutionSystem.Component;

        /// <summary>
        /// True if the built package is valid, false if it was invalidated
        /// </summary>
        public bool IsPackageValid => true;

        /// <summary>
        /// A deserialization constructor.
        /// </summary>
        protected NativeComponentBuiltPackage(SerializationInfo info, StreamingContext context)
        {
            // Keys must match those written in GetObjectData exactly. The field _dependencies is
            // stored under "Dependencies". Renaming a key stops previously serialized packages
            // from loading.
            AbsoluteDirectoryForComponent = info.GetString("AbsoluteDirectoryForComponent");
            RelativePathsForFiles = (IEnumerable<string>) info.GetValue("RelativePathsForFiles", typeof(IEnumerable<string>));
            RuntimeEntityIdentity = (SpecAndQName) info.GetValue("RuntimeEntityIdentity", typeof(SpecAndQName));
            _dependencies = (IEnumerable<SpecAndQName>) info.GetValue("Dependencies", typeof(IEnumerable<SpecAndQName>));
            Token = (BuiltPackageToken) info.GetValue("Token", typeof(BuiltPackageToken));
            TargetIdentity = info.GetString("TargetIdentity");
            CompilerVersion = info.GetUInt32("CompilerVersion");
        }

        /// <summary>
        /// Populates the serialization data for this object.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys must match those read in the deserialization constructor.
            info.AddValue("AbsoluteDirectoryForComponent", AbsoluteDirectoryForComponent);
            info.AddValue("RelativePathsForFiles", RelativePathsForFiles);
            info.AddValue("RuntimeEntityIdentity", RuntimeEntityIdentity);
            info.AddValue("Dependencies", _dependencies);
            info.AddValue("Token", Token);
            info.AddValue("TargetIdentity", TargetIdentity);
            info.AddValue("CompilerVersion", CompilerVersion);
        }
        #region Equals

        /// <summary>
        /// Bool Equals function for BuiltPackage
        /// </summary>
        public bool Equals(NativeComponentBuiltPackage other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // File paths and dependencies are compared regardless of order by sorting both sides,
            // but duplicates still count, so ["a", "a", "b"] does not equal ["a", "b"]. The
            // reference check skips the sort when both sides share one collection.
            return AbsoluteDirectoryForComponent.Equals(other.AbsoluteDirectoryForComponent) &&
                    (ReferenceEquals(RelativePathsForFiles, other.RelativePathsForFiles) ||
                     RelativePathsForFiles.OrderBy(s => s).SequenceEqual(other.RelativePathsForFiles.OrderBy(s => s))) &&
                   RuntimeEntityIdentity.Equals(other.RuntimeEntityIdentity) &&
                   (ReferenceEquals(GetDependencies(), other.GetDependencies()) ||
                    GetDependencies().OrderBy(s => s).SequenceEqual(other.GetDependencies().OrderBy(s => s))) &&
                   Token.Equals(other.Token) && TargetIdentity.Equals(other.TargetIdentity) &&
                   CompilerVersion.Equals(other.CompilerVersion);
        }

        /// <summary>
        /// Bool Equals function for BuiltPackage
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The runtime type must match exactly. This class is not sealed, so a derived instance
            // never equals a base instance with the same fields.
            return obj.GetType() == GetType() && Equals((NativeComponentBuiltPackage)obj);
        }
        #endregion

        /// <summary>
        /// Hash code for NativeComponentBuiltPackage
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = RuntimeEntityIdentity.GetHashCode();
                // A null directory contributes 0 to the hash.
                hashCode = hashCode.CombineHashCodes(AbsoluteDirectoryForComponent?.GetHashCode() ?? 0);

                // Dependencies and paths are combined with the order-invariant combiner, matching
                // the sorted comparison in Equals, so reordered lists give the same hash.
                foreach (var dependency in _dependencies)
                {
                    hashCode = hashCode.CombineHashCodesOrderInvariant(dependency.GetHashCode());
                }
                foreach (var relativePathsForFile in RelativePathsForFiles)
                {
                    hashCode = hashCode.CombineHashCodesOrderInvariant(relativePathsForFile.GetHashCode());
                }

                hashCode = hashCode.CombineHashCodes(Token.GetHashCode());
                // A null target identity contributes 0 to the hash.
                hashCode = hashCode.CombineHashCodes(TargetIdentity?.GetHashCode() ?? 0);
                hashCode = hashCode.CombineHashCodes(CompilerVersion.GetHashCode());
                return hashCode;
            }
        }

        /// <summary>
        /// == operator for NativeComponentBuiltPackage
        /// </summary>
        public static bool operator ==(NativeComponentBuiltPackage left, NativeComponentBuiltPackage right)
        {
            // The static object.Equals returns true for two nulls and false when only one side is
            // null, then calls the override.
            return Equals(left, right);
        }

        /// <summary>
        /// != operator for NativeComponentBuiltPackage
        /// </summary>
        public static bool operator !=(NativeComponentBuiltPackage left, NativeComponentBuiltPackage right)
        {
            return !Equals(left, right);
        }
    }
}
