using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Packaged result of compiling one VI for a native target. It is [Serializable] but implements
    /// ISerializable, so only the fields written in GetObjectData survive a round trip, under
    /// exactly the names read back in the serialization constructor.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("NativeVIBuiltPackage, Name = {_identity.Name}")]
    public class NativeVIBuiltPackage : INativeBuiltPackage, IFrontPanelBuiltPackage, ISerializable, IEquatable<NativeVIBuiltPackage>
    {
        /// <summary>
        /// This structure contain the native VI load info
        /// </summary>
        public ManagedFlattenedObjectBuffer BuiltVI { get; private set; }

        /// <summary>
        /// This dictionary contains mapping from data item name to array index.
        /// </summary>
        public Dictionary<string, int> DataItemNameToIndexMaps { get; private set; }

        /// <summary>
        /// This array contains native data item storage. 
        /// </summary>
        public INativeDataItemStorage[] DataItemStorageArray { get; private set; }

        /// <summary>
        /// Exposed as RuntimeEntityIdentity and used as the seed of GetHashCode.
        /// </summary>
        readonly SpecAndQName _identity;
        private List<SpecAndQName> _dependencies = new List<SpecAndQName>();

        /// <summary>
        /// The compiler version the created this package.
        /// </summary>
        public uint CompilerVersion { get; private set; }

        /// <summary>
        /// Construct the NativeVIBuiltPackage with specified information
        /// </summary>
        /// <param name="identity">Unique identification</param>
        /// <param name="targetIdentity">TargetIdentity of the target that built this package</param>
        /// <param name="builtVI">Flattened class object for this NativeVIBuiltPackage</param>
        /// <param name="frontPanel">Class, AppBuilder Definition or null</param>
        /// <param name="mapFromDataItemNameToIndex">ME data item map</param>
        /// <param name="dataItemStorageArray">ME data item storage</param>
        /// <param name="compilerVersion">Version of the compiler that built this package</param>
        /// <param name="dependencies">Entities this package depends on</param>
        public NativeVIBuiltPackage(SpecAndQName identity, string targetIdentity,
            ManagedFlattenedObjectBuffer builtVI, ICompiledPanel frontPanel,
            Dictionary<string, int> mapFromDataItemNameToIndex, INativeDataItemStorage[] dataItemStorageArray, uint compilerVersion,
            IEnumerable<SpecAndQName> dependencies)
        {
            _identity = identity;
            BuiltVI = builtVI;
            FrontPanel = frontPanel != null ? frontPanel.CompiledPanel : null;
            FrontPanelType = frontPanel != null ? frontPanel.CompiledPanelType : default(FrontPanelType);
            DataItemNameToIndexMaps = mapFromDataItemNameToIndex;
            DataItemStorageArray = dataItemStorageArray;
            CompilerVersion = compilerVersion;
            TargetIdentity = targetIdentity;
            // Copies the sequence once, so later changes to the caller's collection do not reach
            // the package. A null sequence throws ArgumentNullException here.
            _dependencies = new List<SpecAndQName>(dependencies);
        }

        /// <summary>
        /// Returns the entity as a byte array
        /// </summary>
        public byte[] GetBinary()
        {
            // Holds only the flattened VI bytes. The front panel, data item map, storage array and
            // dependencies are not part of this binary.
            return BuiltVI.RawBytes();
        }

        /// <summary>
        /// Returns a IEnumerable of IRuntimeEntityIdentity objects which this built package
        /// depends on.
        /// </summary>
        /// <returns>A IEnumerable of IRuntimeEntityIdentity objects.</returns>
        public IEnumerable<IRuntimeEntityIdentity> GetDependencies()
        {
            // A lazy Cast view over the private list. Callers get a fresh enumerable on each call
            // but cannot add to the list.
            return _dependencies.Cast<IRuntimeEntityIdentity>();
        }

        /// <summary>
        /// Parameters that uniquely identify the entity from which this package
        /// was built.
        /// </summary>
        public IRuntimeEntityIdentity RuntimeEntityIdentity { get { return _identity; } }

        /// <summary>
        /// Uuniquely identifies the DeployableBuiltPackage by its target identity and binary contents.
        /// </summary>
        public BuiltPackageToken Token { get; set; }

        /// <summary>
        /// Specifies the TargetIdentity of the NativeExecutionTarget that was used to build this package
        /// </summary>
        public string TargetIdentity { get; private set; }

        /// <summary>
        /// Class, AppBuilder Definition or null
        /// </summary>
        public string FrontPanel { get; private set; }

        /// <summary>
        /// CompiledPanelType property
        /// </summary>
        public FrontPanelType FrontPanelType { get; private set; }

        /// <summary>
        /// Constant for every instance, so these values are never serialized.
        /// </summary>
        public ObjectTypeInExecutionSystem ObjType { get { return ObjectTypeInExecutionSystem.VirtualInstrument; } }
        public bool IsPackageValid { get { return true; } }

        #region Serialization support

        /// <summary>
        /// Serialization constructor
        /// </summary>
        protected NativeVIBuiltPackage(SerializationInfo info, StreamingContext context)
        {
            // Each key here must match the name used in GetObjectData. A missing key throws
            // SerializationException.
            BuiltVI = (ManagedFlattenedObjectBuffer) info.GetValue("BuiltVI", typeof (ManagedFlattenedObjectBuffer));
            FrontPanel = info.GetString("FrontPanel");
            FrontPanelType = (FrontPanelType) info.GetValue("FrontPanelType", typeof (FrontPanelType));

            // The map is stored as a KeyValuePair array because it is written that way below. It
            // is rebuilt with the default string comparer, whatever comparer the original
            // dictionary used.
            var arr = (KeyValuePair<string, int>[]) info.GetValue("DataItemNameToIndexMaps", typeof(KeyValuePair<string, int>[]));
            DataItemNameToIndexMaps = arr.ToDictionary(pair => pair.Key, pair => pair.Value);

            DataItemStorageArray = (INativeDataItemStorage[]) info.GetValue("DataItemStorageArray", typeof (INativeDataItemStorage[]));
            _identity = (SpecAndQName) info.GetValue("_identity", typeof(SpecAndQName));
            _dependencies = (List<SpecAndQName>)info.GetValue("_dependencies", typeof(List<SpecAndQName>));
            Token = (BuiltPackageToken) info.GetValue("Token", typeof(BuiltPackageToken));
            TargetIdentity = info.GetString("TargetIdentity");
            CompilerVersion = info.GetUInt32("CompilerVersion");
        }

        /// <summary>
        /// Serialization: GetObjectData
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These names form the stored format that the serialization constructor reads.
            // Renaming or dropping one breaks reading of packages already serialized.
            info.AddValue("BuiltVI", BuiltVI);
            info.AddValue("FrontPanel", FrontPanel);
            info.AddValue("FrontPanelType", FrontPanelType);
            // The dictionary is flattened to an array so the serialization constructor can rebuild
            // it with ToDictionary.
            info.AddValue("DataItemNameToIndexMaps", DataItemNameToIndexMaps.ToArray());
            info.AddValue("DataItemStorageArray", DataItemStorageArray);
            info.AddValue("_identity", _identity);
            info.AddValue("_dependencies", _dependencies);
            info.AddValue("Token", Token);
            info.AddValue("TargetIdentity", TargetIdentity);
            info.AddValue("CompilerVersion", CompilerVersion);
        }
        #endregion

        #region object overrides

        /// <summary>Checks if the provided instance is equal to this one.</summary>
        /// <returns>True if equal, otherwise false.</returns>
        public bool Equals(NativeVIBuiltPackage other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The map, storage array and dependencies are compared element by element in
            // enumeration order. Two maps holding the same pairs in a different order can
            // therefore compare unequal.
            return BuiltVI.Equals(other.BuiltVI) &&
                   string.Equals(FrontPanel, other.FrontPanel) &&
                   FrontPanelType.Equals(other.FrontPanelType) &&

                   (ReferenceEquals(DataItemNameToIndexMaps, other.DataItemNameToIndexMaps) ||
                    DataItemNameToIndexMaps != null &&
                    other.DataItemNameToIndexMaps != null &&
                    DataItemNameToIndexMaps.SequenceEqual(other.DataItemNameToIndexMaps)) &&

                   (ReferenceEquals(DataItemStorageArray, other.DataItemStorageArray) ||
                    DataItemStorageArray != null &&
                    other.DataItemStorageArray != null &&
                    DataItemStorageArray.SequenceEqual(other.DataItemStorageArray)) &&

                   RuntimeEntityIdentity.Equals(other.RuntimeEntityIdentity) &&

                   (ReferenceEquals(GetDependencies(), other.GetDependencies()) ||
                    (GetDependencies() != null &&
                     other.GetDependencies() != null &&
                     GetDependencies().SequenceEqual(other.GetDependencies()))) &&

                   Token.Equals(other.Token) &&
                   string.Equals(TargetIdentity, other.TargetIdentity) &&
                   CompilerVersion == other.CompilerVersion;
        }

        /// <summary>Checks if the provided object is equal to this one.</summary>
        /// <returns>True if equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The runtime types must match exactly, so a derived instance never equals a base
            // instance with the same data.
            return obj.GetType() == GetType() && Equals((NativeVIBuiltPackage) obj);
        }

        /// <summary>Gets a unique hashcode for this object.</summary>
        /// <returns>Hash code for this object.</returns>
        public override int GetHashCode()
        {
            // Any field added to Equals should be folded in here too, so equal packages keep equal
            // hash codes.
            var hashCode = _identity.GetHashCode();

            if (_dependencies != null)
            {
                foreach (var dependency in _dependencies)
                {
                    // Dependencies and storage entries are combined order-invariantly. Equal
                    // sequences, which Equals requires, always yield the same hash.
                    hashCode = HashCodeHelper.CombineHashCodesOrderInvariant(hashCode, dependency.GetHashCode());
                }
            }

            hashCode = HashCodeHelper.CombineHashCodes(hashCode, (BuiltVI != null) ? BuiltVI.GetHashCode() : 0);
            hashCode = HashCodeHelper.CombineHashCodes(hashCode, (FrontPanel != null) ? FrontPanel.GetHashCode() : 0);
            hashCode = HashCodeHelper.CombineHashCodes(hashCode, FrontPanelType.GetHashCode());

            if (DataItemStorageArray != null)
            {
                foreach (var storage in DataItemStorageArray)
                {
                    hashCode = HashCodeHelper.CombineHashCodesOrderInvariant(hashCode, storage.GetHashCode());
                }
            }

            hashCode = HashCodeHelper.CombineHashCodes(hashCode, Token.GetHashCode());
            hashCode = HashCodeHelper.CombineHashCodes(hashCode, (TargetIdentity != null) ? TargetIdentity.GetHashCode() : 0);

            if (DataItemNameToIndexMaps != null)
            {
                // The whole map is combined order-invariantly, so insertion order does not affect
                // the hash.
                hashCode = HashCodeHelper.CombineHashCodesOrderInvariant(hashCode, DataItemNameToIndexMaps);
            }

            hashCode = HashCodeHelper.CombineHashCodes(hashCode, CompilerVersion.GetHashCode());

            return hashCode;
        }

        /// <summary>Checks if the provided items are equal.</summary>
        /// <returns>True if equal, otherwise false.</returns>
        public static bool operator ==(NativeVIBuiltPackage left, NativeVIBuiltPackage right)
        {
            // The static object.Equals returns true for two nulls and false for one null, then
            // calls the virtual Equals(object).
            return Equals(left, right);
        }

        /// <summary>Checks if the provided items are unequal.</summary>
        /// <returns>True if unequal, otherwise false.</returns>
        public static bool operator !=(NativeVIBuiltPackage left, NativeVIBuiltPackage right)
        {
            return !Equals(left, right);
        }
        #endregion
    }
}
