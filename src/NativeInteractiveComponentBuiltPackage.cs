/*
 * Describes a built component as a serializable package: its identity, target identity, name,
 * directory, member name lists, compiler version and dependencies. The public constructor copies
 * the given sequences into lists. The protected constructor and GetObjectData round-trip the same
 * fields under string keys, including the settable Token. Equality treats the three member-name
 * lists and the dependencies as unordered collections by sorting them, and the hash code combines
 * those elements order-invariantly so that equal packages hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler;

namespace NationalInstruments.NativeTarget
{
    [Serializable]
    public class NativeInteractiveComponentBuiltPackage : INativeBuiltPackage, IEquatable<NativeInteractiveComponentBuiltPackage>, ISerializable
    {
        /// <summary>
        /// Token is not set here; it is only assigned through its setter or restored during
        /// deserialization.
        /// </summary>
        public NativeInteractiveComponentBuiltPackage(SpecAndQName identity, QualifiedName targetIdentity, string componentName,
            string componentDirectory, IEnumerable<ExtendedQualifiedName> memberNames, IEnumerable<ExtendedQualifiedName> topLevelMemberNames, IEnumerable<ExtendedQualifiedName> exportedMemberNames, uint compilerVersion, IEnumerable<SpecAndQName> dependencies)
        {
            RuntimeEntityIdentity = identity;
            // The target identity is kept as its encoded string, so equality and serialization
            // compare strings rather than QualifiedName objects.
            TargetIdentity = targetIdentity.ToEncodedString();
            ComponentName = componentName;
            ComponentDirectory = componentDirectory;
            // ToList takes a snapshot, so later changes to the caller's sequences do not show up
            // in this package.
            MemberNames = memberNames.ToList();
            TopLevelMemberNames = topLevelMemberNames.ToList();
            ExportedMemberNames = exportedMemberNames.ToList();
            CompilerVersion = compilerVersion;
            // Each SpecAndQName is viewed as IRuntimeEntityIdentity, the element type that
            // GetDependencies and serialization use.
            _dependencies = dependencies.Cast<IRuntimeEntityIdentity>().ToList();
        }

        public string ComponentName { get; }

        public string ComponentDirectory { get; }

        public IEnumerable<ExtendedQualifiedName> MemberNames { get; }
        
        public IEnumerable<ExtendedQualifiedName> TopLevelMemberNames { get; }
        
        public IEnumerable<ExtendedQualifiedName> ExportedMemberNames { get; }
        
        /// <summary>
        /// This package type has no binary form, so this always throws NotSupportedException.
        /// </summary>
        public byte[] GetBinary()
        {
            throw new NotSupportedException();
        }

        private readonly IEnumerable<IRuntimeEntityIdentity> _dependencies;
        
        public IEnumerable<IRuntimeEntityIdentity> GetDependencies()
        {
            return _dependencies;
        }

        public IRuntimeEntityIdentity RuntimeEntityIdentity { get; }
        
        public BuiltPackageToken Token { get; set; }
        
        public string TargetIdentity { get; }
        
        public uint CompilerVersion { get; }

        /// <summary>
        /// Constant values: every instance reports itself as a component and as valid.
        /// </summary>
        public ObjectTypeInExecutionSystem ObjType { get { return ObjectTypeInExecutionSystem.Component; } }
        
        public bool IsPackageValid { get { return true; } }
        
        /// <summary>
        /// Each key read here must match a key written in GetObjectData; a renamed or missing key
        /// makes SerializationInfo throw when the object is rebuilt.
        /// </summary>
        protected NativeInteractiveComponentBuiltPackage(SerializationInfo info, StreamingContext context)
        {
            RuntimeEntityIdentity =
                (SpecAndQName) info.GetValue("RuntimeEntityIdentity", typeof (SpecAndQName));
            TargetIdentity = info.GetString("TargetIdentity");
            Token = (BuiltPackageToken) info.GetValue("Token", typeof (BuiltPackageToken));

            ComponentName = info.GetString("ComponentName");
            ComponentDirectory = info.GetString("ComponentDirectory");
            MemberNames = (IEnumerable<ExtendedQualifiedName>) info.GetValue("MemberNames", typeof(IEnumerable<ExtendedQualifiedName>));
            TopLevelMemberNames = (IEnumerable<ExtendedQualifiedName>) info.GetValue("TopLevelMemberNames", typeof(IEnumerable<ExtendedQualifiedName>));
            ExportedMemberNames = (IEnumerable<ExtendedQualifiedName>) info.GetValue("ExportedMemberNames", typeof(IEnumerable<ExtendedQualifiedName>));
            CompilerVersion = info.GetUInt32("CompilerVersion");
            _dependencies = (IEnumerable<IRuntimeEntityIdentity>) info.GetValue("Dependencies", typeof(IEnumerable<IRuntimeEntityIdentity>));
        }

        /// <summary>
        /// Writes every field that the serialization constructor reads back; virtual so a subclass
        /// can add its own values.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RuntimeEntityIdentity", RuntimeEntityIdentity);
            info.AddValue("TargetIdentity", TargetIdentity);
            info.AddValue("Token", Token);

            info.AddValue("ComponentName", ComponentName);
            info.AddValue("ComponentDirectory", ComponentDirectory);
            info.AddValue("MemberNames", MemberNames);
            info.AddValue("TopLevelMemberNames", TopLevelMemberNames);
            info.AddValue("ExportedMemberNames", ExportedMemberNames);
            info.AddValue("CompilerVersion", CompilerVersion);
            info.AddValue("Dependencies", _dependencies);
        }

        /// <summary>
        /// Compares everything set by either constructor plus Token. The lists are sorted before
        /// SequenceEqual, so order is ignored but duplicates still count. For example, members [B,
        /// A] equal [A, B], but [A, A, B] does not equal [A, B]. Sorting with OrderBy needs the
        /// elements to be comparable.
        /// </summary>
        public bool Equals(NativeInteractiveComponentBuiltPackage other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return
                RuntimeEntityIdentity.Equals(other.RuntimeEntityIdentity)
                && TargetIdentity.Equals(other.TargetIdentity)
                && Token.Equals(other.Token)
                && ComponentName.Equals(other.ComponentName)
                && ComponentDirectory.Equals(other.ComponentDirectory)
                && MemberNames.OrderBy(s => s).SequenceEqual(other.MemberNames.OrderBy(s => s))
                && TopLevelMemberNames.OrderBy(s => s).SequenceEqual(other.TopLevelMemberNames.OrderBy(s => s))
                && ExportedMemberNames.OrderBy(s => s).SequenceEqual(other.ExportedMemberNames.OrderBy(s => s))
                && CompilerVersion.Equals(other.CompilerVersion)
                && _dependencies.OrderBy(s => s).SequenceEqual(other._dependencies.OrderBy(s => s));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact-type check keeps an instance of a subclass from comparing equal to a base
            // instance.
            return obj.GetType() == GetType() && Equals((NativeInteractiveComponentBuiltPackage)obj);
        }

        public override int GetHashCode()
        {
            // Member lists and dependencies are folded in with the order-invariant combiner, which
            // matches Equals ignoring their order. Scalar fields use the ordinary combiner.
            // TargetIdentity contributes 0 when null.
            int hash = RuntimeEntityIdentity.GetHashCode();
            hash = HashCodeHelper.CombineHashCodes(hash, TargetIdentity?.GetHashCode() ?? 0);
            hash = HashCodeHelper.CombineHashCodes(hash, Token.GetHashCode());
            hash = HashCodeHelper.CombineHashCodes(hash, ComponentName.GetHashCode());
            hash = HashCodeHelper.CombineHashCodes(hash, ComponentDirectory.GetHashCode());
            foreach (var memberName in MemberNames)
            {
                hash = HashCodeHelper.CombineHashCodesOrderInvariant(hash, memberName.GetHashCode());
            }
            foreach (var memberName in TopLevelMemberNames)
            {
                hash = HashCodeHelper.CombineHashCodesOrderInvariant(hash, memberName.GetHashCode());
            }
            foreach (var memberName in ExportedMemberNames)
            {
                hash = HashCodeHelper.CombineHashCodesOrderInvariant(hash, memberName.GetHashCode());
            }
            hash = HashCodeHelper.CombineHashCodes(hash, CompilerVersion.GetHashCode());
            foreach (var dependency in _dependencies)
            {
                hash = HashCodeHelper.CombineHashCodesOrderInvariant(hash, dependency.GetHashCode());
            }
            return hash;
        }

        public static bool operator ==(NativeInteractiveComponentBuiltPackage left, NativeInteractiveComponentBuiltPackage right)
        {
            // Uses static object.Equals, so two nulls are equal and a single null is not;
            // otherwise it calls the virtual Equals(object) overload.
            return Equals(left, right);
        }

        public static bool operator !=(NativeInteractiveComponentBuiltPackage left, NativeInteractiveComponentBuiltPackage right)
        {
            return !Equals(left, right);
        }
    }
}
