using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Provides runtime names for all classes referenced in a VI chain.
    /// </summary>
    public sealed class ClassRuntimeNameMapping : IEquatable<ClassRuntimeNameMapping>, ICopyOnlyClassRuntimeNameMapping
    {
        /// <summary>
        /// Keys are class type-definition qualified names; values are runtime names. Equality,
        /// hashing and copying all work on this dictionary alone.
        /// </summary>
        private Dictionary<QualifiedName, string> _mapping;

        /// <summary>
        /// Get an empty instance of ClassRuntimeNameMapping.
        /// </summary>
        public static ClassRuntimeNameMapping Empty
        {
            // Returns a new instance on every call, so callers may mutate the result without
            // affecting other users of Empty.
            get { return new ClassRuntimeNameMapping(); }
        }

        /// <summary>
        /// Construct an empty mapping.
        /// </summary>
        public ClassRuntimeNameMapping()
        {
            _mapping = new Dictionary<QualifiedName, string>();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="mapping"></param>
        public ClassRuntimeNameMapping(ClassRuntimeNameMapping mapping)
        {
            // Copies the dictionary, so later edits to either mapping do not show up in the other.
            _mapping = new Dictionary<QualifiedName, string>(mapping._mapping);
        }

        /// <summary>
        /// Returns a hash code for the current object.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // Keys and values are hashed order-invariantly, because dictionary enumeration order
            // is unspecified and equal mappings must hash alike.
            return
                HashCodeHelper.CombineHashCodesOrderInvariant(
                    HashCodeHelper.CombineHashCodesOrderInvariant(0, _mapping.Keys),
                    _mapping.Values);
        }

        internal static ClassRuntimeNameMapping CreateFromSerializedData(string name, SerializationInfo info)
        {
            // Expects the list written from GetSerializableData, with keys holding QualifiedName
            // encoded strings.
            List<KeyValuePair<string, string>> stringPairList = (List<KeyValuePair<string, string>>)info.GetValue(name, typeof(List<KeyValuePair<string, string>>));
            ClassRuntimeNameMapping mapping = new ClassRuntimeNameMapping();
            mapping.PopulateMappingFromStringPairs(stringPairList);

            return mapping;
        }

        void PopulateMappingFromStringPairs(IEnumerable<KeyValuePair<string, string>> stringPairEnumerable)
        {
            foreach (KeyValuePair<string, string> stringPair in stringPairEnumerable)
            {
                // Uses the indexer, so a repeated key keeps the last value instead of throwing.
                _mapping[QualifiedName.Parse(stringPair.Key)] = stringPair.Value;
            }
        }

        internal void FillFromLegacySerializedData(IEnumerable<KeyValuePair<string, string>> stringPairList, StreamingContext context)
        {
            foreach (var stringPair in stringPairList)
            {
                // Legacy data stores serialized NIType strings rather than qualified names, so
                // each is resolved to a type first.
                NIType classType = CompileCacheNITypeSerializationHelpers.GetDeserializedType(stringPair.Key, context);
                QualifiedName classQualifiedName = classType.GetTypeDefinitionQualifiedName();
                // Add throws on a duplicate key, unlike PopulateMappingFromStringPairs which
                // overwrites.
                _mapping.Add(classQualifiedName, stringPair.Value);
            }
        }

        internal IEnumerable<KeyValuePair<string, string>> GetSerializableData()
        {
            List<KeyValuePair<string, string>> serializableData = new List<KeyValuePair<string, string>>();
            foreach (var kvPair in _mapping)
            {
                // Encoded form is what QualifiedName.Parse reads back in CreateFromSerializedData.
                string classString = kvPair.Key.ToEncodedString();
                serializableData.Add(new KeyValuePair<string, string>(classString, kvPair.Value));
            }
            return serializableData;
        }

        /// <summary>
        /// Gets or sets the runtime name for the specified class type. Does not support polymorphic variant types.
        /// </summary>
        /// <exception cref="System.ArgumentException">Passed a polymorphic variant NIType.</exception>
        public string this[NIType type]
        {
            // Throws KeyNotFoundException when the class has no entry; use TryGetValue when
            // absence is expected.
            get { return _mapping[type.GetTypeDefinitionQualifiedName()]; }
            set { _mapping[type.GetTypeDefinitionQualifiedName()] = value; }
        }

        /// <summary>
        /// Gets or sets the runtime name for the specified class qualified name.
        /// </summary>
        public string this[QualifiedName classQualifiedName]
        {
            get { return _mapping[classQualifiedName]; }
            set { _mapping[classQualifiedName] = value; }
        }

        /// <summary>
        /// Attempts to get the runtime name for a class.
        /// </summary>
        public bool TryGetValue(QualifiedName classQualifiedName, out string runtimeName)
        {
            return _mapping.TryGetValue(classQualifiedName, out runtimeName);
        }

        /// <summary>
        /// Attempts to get the runtime name for a type.
        /// </summary>
        /// <exception cref="System.ArgumentException">Passed a polymorphic variant NIType.</exception>
        public bool TryGetValue(NIType type, out string runtimeName)
        {
            return TryGetValue(type.GetTypeDefinitionQualifiedName(), out runtimeName);
        }

        /// <summary>
        /// Determines whether the mapping contains a runtime name for the specified class.
        /// </summary>
        /// <exception cref="System.ArgumentException">Passed a polymorphic variant NIType.</exception>
        public bool ContainsKey(NIType type)
        {
            return _mapping.ContainsKey(type.GetTypeDefinitionQualifiedName());
        }

        /// <summary>
        /// Attempts to copy mappings from another object. Will not overwrite existing mappings.
        /// </summary>
        /// <param name="toCopyFrom">Mappings to copy from.</param>
        /// <exception cref="System.ArgumentNullException">The parameter is null.</exception>
        public void CopyMappingsFrom(ICopyOnlyClassRuntimeNameMapping toCopyFrom)
        {
            // Double dispatch through the interface lets the source decide how to copy into this
            // instance.
            toCopyFrom.CopyMappingsTo(this);
        }

        /// <summary>
        /// Attempts to copy mappings to another object. Will not overwrite existing mappings.
        /// </summary>
        /// <param name="toCopyTo">Mappings to copy to.</param>
        /// <exception cref="System.ArgumentNullException">The parameter is null.</exception>
        public void CopyMappingsTo(ClassRuntimeNameMapping toCopyTo)
        {
            toCopyTo.CopyMappingsFromCore(this);
        }

        void CopyMappingsFromCore(ClassRuntimeNameMapping toCopyFrom)
        {
            // Existing keys in this mapping win; only keys not already present are added.
            _mapping.AddRangeIfNew(toCopyFrom._mapping);
        }

        /// <summary>
        /// Returns true if both mappings have the same keys, and all values are equal.
        /// </summary>
        /// <param name="other">Ignored if null.</param>
        public bool Equals(ClassRuntimeNameMapping other)
        {
            if ((object)other == null)
                return false;

            var mapping1 = _mapping;
            var mapping2 = other._mapping;

            // Equal counts plus every key of this mapping found with an equal value means the key
            // sets are identical.
            if (mapping1.Count != mapping2.Count)
                return false;

            foreach (var kvPair1 in mapping1)
            {
                string value2;
                if (!mapping2.TryGetValue(kvPair1.Key, out value2))
                    return false;
                // String comparison is ordinal, and two null values compare equal.
                if (kvPair1.Value != value2)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true if both mappings have the same keys, and all values are equal.
        /// </summary>
        /// <param name="obj">Ignored if not a ClassRuntimeNameMapping.</param>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var castedObject = obj as ClassRuntimeNameMapping;
            return castedObject != null && Equals(castedObject);
        }

        /// <summary>
        /// Returns true if both mappings have the same keys, and all values are equal. Respects nulls.
        /// </summary>
        public static bool operator ==(ClassRuntimeNameMapping left, ClassRuntimeNameMapping right)
        {
            // Two null references are equal; a null and a non-null reference are not.
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        /// <summary>
        /// Returns true if the mappings have different keys or any difference in values. Respects nulls.
        /// </summary>
        public static bool operator !=(ClassRuntimeNameMapping left, ClassRuntimeNameMapping right)
        {
            return !(left == right);
        }
    }
}
