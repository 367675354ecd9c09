using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Diagnostics;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    ///     Holds onto the built type.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("NativeTypeBuiltPackage, Name = {_identity.Name}")]
    public class NativeTypeBuiltPackage : IEquatable<NativeTypeBuiltPackage>, INativeBuiltPackage, ISerializable
    {
        private readonly SpecAndQName _identity;
        private readonly List<SpecAndQName> _dependencies;

        /// <summary>
        ///     Gets the built type.
        /// </summary>
        public ManagedFlattenedObjectBuffer BuiltType { get; private set; }

        /// <summary>
        ///     Compiler Version.
        /// </summary>
        public uint CompilerVersion { get; private set; }

        /// <summary>
        /// Gets the type of this runtime data object.
        /// </summary>
        public ObjectTypeInExecutionSystem ObjType => ObjectTypeInExecutionSystem.Class;

        /// <summary />
        public NativeTypeBuiltPackage(SpecAndQName identity, string targetIdentity, ManagedFlattenedObjectBuffer builtType, uint compilerVersion, IEnumerable<SpecAndQName> dependencies)
        {
            _identity = identity;
            TargetIdentity = targetIdentity;
            BuiltType = builtType;
            CompilerVersion = compilerVersion;
            // dependencies must not be null, because Any() throws on null. An empty sequence is
            // stored as null, GetDependencies turns null back into an empty sequence, and the hash
            // skips it.
            _dependencies = dependencies.Any() ? new List<SpecAndQName>(dependencies) : null;
        }

        /// <summary>
        ///     Gets the binary form of the package
        /// </summary>
        public byte[] GetBinary()
        {
            return BuiltType.RawBytes();
        }

        /// <inheritdoc />
        public IEnumerable<IRuntimeEntityIdentity> GetDependencies()
        {
            if (_dependencies == null)
            {
                return Enumerable.Empty<IRuntimeEntityIdentity>();
            }

            return _dependencies.Cast<IRuntimeEntityIdentity>();
        }

        /// <summary>
        /// Gets the runtime Class identity of this package
        /// </summary>
        public IRuntimeEntityIdentity RuntimeEntityIdentity => _identity;

        /// <summary>
        /// Gets or sets the token for this package
        /// </summary>
        public BuiltPackageToken Token { get; set; }

        /// <summary>
        ///     Gets the target kind that this application is built for.
        /// </summary>
        public string TargetIdentity { get; private set; }

        /// <summary>
        ///     Indicates that if this effigy has a valid package or not
        /// </summary>
        public bool IsPackageValid => true;

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeTypeBuiltPackage"/> class.
        /// This constructor is used for deserialization.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The serialization context.</param>
        protected NativeTypeBuiltPackage(SerializationInfo info, StreamingContext context)
        {
            // Keys must match those written in GetObjectData exactly. Renaming one on either side
            // stops the data from being read.
            BuiltType = (ManagedFlattenedObjectBuffer)info.GetValue("BuiltType", typeof(ManagedFlattenedObjectBuffer));
            _identity = (SpecAndQName)info.GetValue("_identity", typeof(SpecAndQName));
            _dependencies = (List<SpecAndQName>)info.GetValue("_dependencies", typeof(List<SpecAndQName>));
            Token = (BuiltPackageToken)info.GetValue("Token", typeof(BuiltPackageToken));
            TargetIdentity = info.GetString("TargetIdentity");
            CompilerVersion = info.GetUInt32("CompilerVersion");
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see StreamingContext) for this serialization.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("BuiltType", BuiltType);
            info.AddValue("_identity", _identity);
            info.AddValue("_dependencies", _dependencies);
            info.AddValue("Token", Token);
            info.AddValue("TargetIdentity", TargetIdentity);
            info.AddValue("CompilerVersion", CompilerVersion);
        }

        #endregion

		#region Equality Members

        /// <inheritdoc />
        public bool Equals(NativeTypeBuiltPackage other)
        {
            // Cast to object so the test is by reference and does not go through the overloaded ==
            // operator.
            if ((object)other == null)
            {
                return false;
            }

            if ((object)this == (object)other)
            {
                return true;
            }

            // BuiltType must not be null here, because Equals is called on it directly.
            if (!BuiltType.Equals(other.BuiltType) ||
                !RuntimeEntityIdentity.Equals(other.RuntimeEntityIdentity))
            {
                return false;
            }

            // Dependencies compare as sequences, so order matters. Two packages with no
            // dependencies both yield empty sequences and compare equal.
            if (GetDependencies() != other.GetDependencies() &&
                (GetDependencies() == null ||
                 other.GetDependencies() == null ||
                 !GetDependencies().SequenceEqual(other.GetDependencies())))
            {
                return false;
            }

            return Object.Equals(Token, other.Token) &&
                   string.Equals(TargetIdentity, other.TargetIdentity) &&
                   CompilerVersion == other.CompilerVersion;
        }

        /// <inheritdoc />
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
            // Only an exact runtime type match counts, so a derived package never equals a base
            // one with the same fields.
            return obj.GetType() == GetType() && Equals((NativeTypeBuiltPackage)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Dependencies are combined order-invariantly while Equals compares them in order.
            // Equal packages still get equal hashes, and reordered ones may collide.
            var hashCode = _identity.GetHashCode();
            if (_dependencies != null)
            {
                foreach (var dependency in _dependencies)
                {
                    hashCode = hashCode.CombineHashCodesOrderInvariant(dependency.GetHashCode());
                }
            }

            hashCode = hashCode.CombineHashCodes(BuiltType != null ? BuiltType.GetHashCode() : 0);
            hashCode = hashCode.CombineHashCodes(Token.GetHashCode());
            hashCode = hashCode.CombineHashCodes(TargetIdentity != null ? TargetIdentity.GetHashCode() : 0);
            hashCode = hashCode.CombineHashCodes(CompilerVersion.GetHashCode());
            return hashCode;
        }

        /// <summary>
        /// Equality operator, for this and right.
        /// </summary>
        public static bool operator ==(NativeTypeBuiltPackage left, NativeTypeBuiltPackage right)
        {
            // Object.Equals returns true when both are null, false when only one is, and otherwise
            // calls Equals(object).
            return Object.Equals(left, right);
        }

        /// <summary>
        /// Inequality operator, for this and right.
        /// </summary>
        public static bool operator !=(NativeTypeBuiltPackage left, NativeTypeBuiltPackage right)
        {
            return !Object.Equals(left, right);
        }
        #endregion
    }
}
