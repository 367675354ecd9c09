using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using PFQname = NationalInstruments.Linking.ExtendedQualifiedName;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Implementation of <see cref="CompileSignature"/> that adds the CompileHandler signatures and
    /// the SpecAndQName difference to allow comparing VIs, Types, Scalars, etc. and the CompileHandler
    /// signature
    /// </summary>
    [Serializable]
    public class NativeTypeCompileSignature : TypeCompileSignature, ISupportDynamicApis, ISignatureWithClassRuntimeNameMapping
    {
        /// <summary>
        /// Excluded from default field serialization; GetObjectData writes the mapping under its
        /// own key and the deserialization constructor rebuilds it.
        /// </summary>
        [NonSerialized]
        private readonly ClassRuntimeNameMapping _classRuntimeNameMapping;
            
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">Type associated with this DFIR blob</param>
        /// <param name="name">Name of the DFIR blob</param>
        /// <param name="apiInformation">Dynamic API information (DFIR blob metadata)</param>
        /// <param name="typeToRuntimeName">Mapping of class-to-runtime names</param>
        public NativeTypeCompileSignature(
            NIType type,
            PFQname name,
            DynamicApiInformation apiInformation,
            ClassRuntimeNameMapping typeToRuntimeName) : base(type, name)
        {
            DynamicApiInformation = apiInformation;
            // Stores a new ClassRuntimeNameMapping built from the argument, not the caller's
            // instance, so equality and hashing use this signature's own object.
            _classRuntimeNameMapping = new ClassRuntimeNameMapping(typeToRuntimeName);
        }

        /// <summary>
        /// Fills the class runtime name mapping.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="classRuntimeNameMapping">The class runtime name mapping.</param>
        /// <param name="cache">The cache.</param>
        public static ClassRuntimeNameMapping FillClassRuntimeNameMapping(
            DfirRoot type,
            ClassRuntimeNameMapping classRuntimeNameMapping,
            IPersistentCache cache)
        {
            // The aggregator fills a new mapping built from the input, so the argument instance is
            // not the object returned.
            var clonedClassRuntimeNameMapping = new ClassRuntimeNameMapping(classRuntimeNameMapping);
            var typeInfoAggregator = new NativeSourceBasedTypeInfoAggregator(type.SignatureDependencies, cache, clonedClassRuntimeNameMapping);

            var defType = TypeDefinitionHelper.GetTypeDefinitionDfirRootType(type);
            // A user-defined class gets its runtime name from the DFIR's SpecAndQName. The search
            // below then starts from its base type.
            if (PFTypes.IsUserDefinedClass(defType))
            {
                typeInfoAggregator.CacheClassRuntimeName(defType, type.SpecAndQName.RuntimeName);
                defType = defType.GetBaseType();
            }

            // Every public user-defined class found from defType and its ancestors is cached
            // through the single-argument overload.
            foreach (var userDefinedClass in FindPublicUserDefinedClassesAndAncestors.Find(defType, typeInfoAggregator))
            {
                typeInfoAggregator.CacheClassRuntimeName(userDefinedClass);
            }

            // Returns the aggregator's mapping, which holds the input entries plus those cached
            // above.
            return typeInfoAggregator.ClassRuntimeNameMapping;
        }

        /// <summary>
        /// Mapping of class-to-runtime names related to the DFIR blob of interest.  Specifically this only contains mappings from global class definitions
        /// within the same assembly based on the structure of how the DFIR blob was compiled.
        /// </summary>
        public ICopyOnlyClassRuntimeNameMapping SignatureClassRuntimeNameMapping => _classRuntimeNameMapping;
            
        /// <summary>
        /// Dynamic API information (DFIR blob metadata)
        /// </summary>
        public DynamicApiInformation DynamicApiInformation { get; }

        #region IEquatable<NativeTypeCompileSignature> Members

        /// <summary>
        /// Tests for equality with a <see cref="NativeTypeCompileSignature"/> instance.
        /// </summary>
        /// <param name="other">The other instance to compare with this one.</param>
        /// <returns>True if they are equal.</returns>
        public bool Equals(NativeTypeCompileSignature other)
        {
            // Need to do the null check here too since the null makes it through to this method.
            // It causes the compiler to misuse EqualsFields and try to call GetType() on null.
            // Don't call Object.Equals here bc it messes up the conversion.
            if (other == null)
            {
                // A null argument is never equal, even though the operators pass it through.
                return false;
            }

            // Same reference skips the field comparison.
            return ReferenceEquals(this, other) || EqualsFields(other);
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Gets a value indicating whether the specified <see cref="Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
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

            // Runtime types must match exactly, so an instance of a derived type never equals an
            // instance of this type through this override.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            // The cast cannot fail because the runtime types matched above.
            return Equals((NativeTypeCompileSignature)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the same three parts EqualsFields compares: base fields,
            // DynamicApiInformation and the mapping. Equal signatures therefore hash equally; keep
            // both in step when adding fields.
            var hashCode = HashCodeHelper.CombineHashCodes(base.GetHashCode(), DynamicApiInformation.GetHashCode());
            return HashCodeHelper.CombineHashCodes(hashCode, _classRuntimeNameMapping.GetHashCode()); // for class_to_runtime_name stuff
        }

        #endregion

        #region operators

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(NativeTypeCompileSignature left, NativeTypeCompileSignature right)
        {
            // Static object.Equals returns true for two nulls and false for one null, and
            // otherwise calls the Equals(object) override.
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(NativeTypeCompileSignature left, NativeTypeCompileSignature right)
        {
            return !Equals(left, right);
        }

        #endregion

        #region EqualsFields

        /// <summary>
        /// Actually check for equality of fields. Everything in the equals implementation (other than the cast), must be done on this class.
        /// The reason for this, is it means any class maintaining inheritance will be able to skip the expensive casting to class types inside
        /// equals, and simply be able to call EqualsFields, since the verification on the cast has already been completed in the equality check.
        /// </summary>
        /// <param name="other">Another <see cref="CompileSignature"/></param>
        /// <returns>True if the two CompileSignatures describe the same compiled object.</returns>
        protected override bool EqualsFields(CompileSignature other)
        {
            // Checks run in order and stop at the first mismatch: type, base fields, API
            // information, then the mapping.
            if (other is NativeTypeCompileSignature nativeTypeCompileSignature
                && base.EqualsFields(other)
                && DynamicApiInformation.Equals(nativeTypeCompileSignature.DynamicApiInformation))
            {
                return _classRuntimeNameMapping.Equals(nativeTypeCompileSignature._classRuntimeNameMapping);
            }

            return false;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeTypeCompileSignature"/> class. Deserialization constructor.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
        protected NativeTypeCompileSignature(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This entry is required; GetValue throws SerializationException if it is missing.
            DynamicApiInformation = (DynamicApiInformation)info.GetValue("DynamicApiInformation", typeof(DynamicApiInformation));
            
            var existsStringMap = false;
            // SerializationInfo has no lookup by name, so the entries are scanned for the optional
            // mapping key.
            foreach (var serInfo in info)
            {
                if (serInfo.Name.Equals("_nativeTypeCompileSignatureClassRuntimeNameMapping"))
                {
                    existsStringMap = true;
                    break;
                }
            }

            if (existsStringMap)
            {
                _classRuntimeNameMapping = ClassRuntimeNameMapping.CreateFromSerializedData("_nativeTypeCompileSignatureClassRuntimeNameMapping",
                    info);
            }
            else
            {
                // Data without the mapping entry deserializes with an empty mapping instead of
                // failing.
                _classRuntimeNameMapping = ClassRuntimeNameMapping.Empty;
            }
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
        /// This classes name-> value map, will contain an entry called: "_nativeTypeCompileSignatureClassRuntimeNameMapping"
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, matching the base constructor call in the
            // deserialization constructor.
            base.GetObjectData(info, context);
           
            info.AddValue("DynamicApiInformation", DynamicApiInformation);
            // Key must match the name the deserialization constructor searches for, or the mapping
            // comes back empty.
            info.AddValue("_nativeTypeCompileSignatureClassRuntimeNameMapping", _classRuntimeNameMapping.GetSerializableData());
        }
        #endregion
    }
}
