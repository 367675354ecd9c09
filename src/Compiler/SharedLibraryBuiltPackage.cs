using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// This class contains all of the information necessary to represent an SLI's knowledge of a SharedLibrary
    /// </summary>
    [Serializable]
    public sealed class SharedLibraryBuiltPackage : INativeBuiltPackage, IDependsOnExternalFiles, ISerializable, IEquatable<SharedLibraryBuiltPackage>
    {
        /// <summary>
        /// Holds the library path or name, the name it is deployed under and the copy flag. It is
        /// serialized as a single value.
        /// </summary>
        private readonly ExternalFileDependencyInfo _externalFileDependencyInfo;

        /// <summary>
        /// SharedLibraryBuiltPackage Constructor
        /// <param name="libraryPathOrName">Full path to library if copying, or name to search for after seth has been run while copying</param>
        /// <param name="shouldLibraryBeCopiedOnDeploy">If true, will copy the library file to the "Required Files" folder in LV.Build.ProjectFiles. Otherwise, seth will be run by the LV head and will be responsible for locating the library to copy itself</param>
        /// </summary>
        public SharedLibraryBuiltPackage(SpecAndQName runtimeEntityIdentity, QualifiedName targetIdentity, uint compilerVersion, string libraryPathOrName, bool shouldLibraryBeCopiedOnDeploy)
        {
            RuntimeEntityIdentity = runtimeEntityIdentity;
            TargetIdentity = targetIdentity.ToString();
            CompilerVersion = compilerVersion;
            // When copying, the deployed name is the file name of the path, e.g. "libs/foo.dll"
            // gives "foo.dll". Otherwise the given string is used unchanged.
            var libraryName = shouldLibraryBeCopiedOnDeploy ? LongPath.GetFileName(libraryPathOrName) : libraryPathOrName;
            _externalFileDependencyInfo = new ExternalFileDependencyInfo(libraryPathOrName, libraryName, shouldLibraryBeCopiedOnDeploy);
        }

        /// <summary>
        /// Library Path
        /// </summary>
        public string LibraryPathOrName => _externalFileDependencyInfo.FilePath;

        /// <summary>
        /// ShouldLibraryBeCopiedOnDeploy
        /// </summary>
        public bool ShouldLibraryBeCopiedOnDeploy => _externalFileDependencyInfo.WasFileCopiedOrCreated;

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
            // A shared library package reports no runtime-entity dependencies.
            return Enumerable.Empty<IRuntimeEntityIdentity>();
        }

        /// <summary>
        /// The built package identity of the RuntimeEntityInfo
        /// </summary>
        public IRuntimeEntityIdentity RuntimeEntityIdentity { get;}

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
        public ObjectTypeInExecutionSystem ObjType => ObjectTypeInExecutionSystem.SharedLibrary;

        /// <summary>
        /// True if the built package is valid, false if it was invalidated
        /// </summary>
        public bool IsPackageValid => true;

        /// <summary>
        /// Copies any external dependencies to the target location. If a library is linked against then we need to make sure there is
        /// always a copy of it available at a runtime controlled location. This function is used by the ExecutionManagerHelper.CopyLibrariesToRequiredLocation call
        /// that seth calls into to satisfy this condition.
        /// </summary>
        /// <param name="destinationDirectory">The directory where runtime files are expected to be deployed</param>
        public IEnumerable<ExternalFileDependencyInfo> CopyFiles(string destinationDirectory)
        {
            // When the library is not copied, nothing on disk is touched, but the dependency info
            // is still returned.
            if (ShouldLibraryBeCopiedOnDeploy)
            {
                // This is checked before the try block so that a missing source gets its own
                // message instead of the generic copy failure.
                if (!LongPathFile.Exists(LibraryPathOrName))
                {
                    throw new CompileException($"Unable to copy Library for SLI, {RuntimeEntityIdentity.EditorName}; library not found at expected location: {LibraryPathOrName}.");
                }
                try
                {
                    var newPath = LongPath.Combine(destinationDirectory, _externalFileDependencyInfo.RelativePathToCopyTo);
                    // An existing file at the destination is left in place and not overwritten, so
                    // repeated deploys copy only once. The parent directory is created first
                    // because the copy does not create it.
                    if (!LongPathFile.Exists(newPath))
                    {
                        LongPathDirectory.CreateDirectory(LongPath.GetDirectoryName(newPath));
                        LongPathFile.Copy(LibraryPathOrName, newPath);
                    }
                }
                catch
                {
                    // Any failure while building the path, creating the directory or copying is
                    // reported as this single CompileException.
                    throw new CompileException($"Unable to copy Library for SLI, {RuntimeEntityIdentity.EditorName}; exception thrown during copy operation.");
                }
            }
            // The info is returned whether or not a copy took place.
            return _externalFileDependencyInfo.ToEnumerable();
        }

        /// <summary>
        /// A deserialization constructor.
        /// </summary>
        private SharedLibraryBuiltPackage(SerializationInfo info, StreamingContext context)
        {
            // Keys must match those written in GetObjectData exactly. Renaming one stops
            // previously serialized packages from loading.
            _externalFileDependencyInfo = (ExternalFileDependencyInfo) info.GetValue("_externalFileDependencyInfo", typeof(ExternalFileDependencyInfo));
            RuntimeEntityIdentity = (SpecAndQName) info.GetValue("RuntimeEntityIdentity", typeof(SpecAndQName));
            Token = (BuiltPackageToken) info.GetValue("Token", typeof(BuiltPackageToken));
            TargetIdentity = info.GetString("TargetIdentity");
            CompilerVersion = info.GetUInt32("CompilerVersion");
        }

        /// <summary>
        /// Populates the serialization data for this object.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys must match those read in the deserialization constructor.
            info.AddValue("_externalFileDependencyInfo", _externalFileDependencyInfo);
            info.AddValue("RuntimeEntityIdentity", RuntimeEntityIdentity);
            info.AddValue("Token", Token);
            info.AddValue("TargetIdentity", TargetIdentity);
            info.AddValue("CompilerVersion", CompilerVersion);
        }
        #region Equals

        /// <summary>
        /// Bool Equals function for BuiltPackage
        /// </summary>
        public bool Equals(SharedLibraryBuiltPackage other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // All serialized fields take part, plus ObjType.
            return RuntimeEntityIdentity.Equals(other.RuntimeEntityIdentity) && Token.Equals(other.Token) &&
                TargetIdentity.Equals(other.TargetIdentity) && CompilerVersion.Equals(other.CompilerVersion) && ObjType == other.ObjType && _externalFileDependencyInfo == other._externalFileDependencyInfo;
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
            // Only objects of exactly this runtime type can be equal.
            return obj.GetType() == GetType() && Equals((SharedLibraryBuiltPackage) obj);
        }

        /// <summary>
        /// Equality operator override of SharedLibraryBuiltPackage
        /// </summary>
        public static bool operator ==(SharedLibraryBuiltPackage left, SharedLibraryBuiltPackage right)
        {
            // The static object.Equals returns true for two nulls and false when only one side is
            // null, then calls the override.
            return Equals(left, right);
        }

        /// <summary>
        /// Not Equals operator override of SharedLibraryBuiltPackage
        /// </summary>
        public static bool operator !=(SharedLibraryBuiltPackage left, SharedLibraryBuiltPackage right)
        {
            return !Equals(left, right);
        }

        #endregion
        /// <summary>
        /// Hash code for Shared Library BuiltPackage
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // These are the same fields that Equals compares.
                var hashCode = RuntimeEntityIdentity.GetHashCode();
                hashCode = hashCode.CombineHashCodes(_externalFileDependencyInfo.GetHashCode());
                hashCode = hashCode.CombineHashCodes(Token.GetHashCode());
                hashCode = hashCode.CombineHashCodes(TargetIdentity.GetHashCode());
                hashCode = hashCode.CombineHashCodes(CompilerVersion.GetHashCode());
                hashCode = hashCode.CombineHashCodes(ObjType.GetHashCode());
                return hashCode;
            }
        }
    }
}
