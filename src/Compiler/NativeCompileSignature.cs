using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using System.Linq;
using System;
using NationalInstruments.Compiler;
using NationalInstruments.Reflection;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Compiler Signature that has certain additional information needed for caching.
    /// </summary>
    [Serializable]
    public class NativeCompileSignature : CompileSignature, IEquatable<NativeCompileSignature>, ISignatureWithClassRuntimeNameMapping
    {
        /// <summary>
        /// The settings of the ConnectorPane. 
        /// </summary>
        [NonSerialized]
        private readonly ConnectorPaneSettings _connectorPaneSettings;

        /// <summary>
        /// Content of the Connector Pane. 
        /// </summary>
        [NonSerialized]
        private readonly uint[] _parameterSettings;

        /// <summary>
        /// Hashcode for checking whether the Connector Pane changed or not.  
        /// </summary>
        private readonly int _connectorPaneChecksum;

        /// <summary>
        /// Name of each node terminal bound to a Control or Indicator on the Connector Pane.  This
        /// will be an empty string for unwired Connector Pane terminals.
        /// </summary>
        [NonSerialized]
        private readonly string[] _nativeParameterNames;

        /// <summary>
        /// Class runtime names of this function's signature.  Used to resolve name conflicts.
        /// </summary>
        [NonSerialized]
        private readonly ClassRuntimeNameMapping _compileSignatureClassRuntimeNameMapping;
        /// <summary>
        /// Initializes a new instance of the <see cref="NativeCompileSignature" /> structure.
        /// </summary>
        /// <param name="functionName">The function's qualified name.</param>
        /// <param name="parameters">The parameters of the function.</param>
        /// <param name="reentrancy">The reentrancy type.</param>
        /// <param name="isYielding">A value indicating whether this signature is of a yielding function.</param>
        /// <param name="isFunctional">A value indicating whether the function is considered to be a function.
        ///   That is, its reentrancy is preallocated and it observes a restricted set of rules regarding
        ///   parameters.</param>
        /// <param name="threadAffinity">The thread affinity of the function.</param>
        /// <param name="shouldAlwaysInline">A value indicating if the function should always be inlined into a caller.</param>
        /// <param name="mayWantToInline">A value indicating whether this function MAY want to be inlined into a caller.  This differs from ShouldAlwaysBeInlined
        /// in that in the case of a conflict between different calls sites, this value should win.</param>
        /// <param name="priority">The compileSignature priority.</param>
        /// <param name="callingConvention">The calling convention.</param>
        /// <param name="connectorPaneSettings">The VI Connector Pane settings.</param>
        /// <param name="parameterSettings">Settings for each VI parameter terminal.</param>
        /// <param name="nativeParameterNames">Names for each VI parameter terminal.</param>
        /// <param name="connectorPaneChecksum">Checksum of the VI Connector Pane.</param>
        /// <param name="classRuntimeNameMapping">Class runtime name mapping for the output of the backend compile.</param>           
        public NativeCompileSignature(
            ExtendedQualifiedName functionName,
            IEnumerable<CompileSignatureParameter> parameters,
            Reentrancy reentrancy,
            bool isYielding,
            bool isFunctional,
            ThreadAffinity threadAffinity,
            bool shouldAlwaysInline,
            bool mayWantToInline,
            ExecutionPriority priority,
            CallingConvention callingConvention,
            ConnectorPaneSettings connectorPaneSettings,
            uint[] parameterSettings,
            IEnumerable<string> nativeParameterNames,
            int connectorPaneChecksum,
            ClassRuntimeNameMapping classRuntimeNameMapping)
            : base(
            functionName,
            parameters,
            reentrancy,
            isYielding,
            isFunctional,
            threadAffinity,
            shouldAlwaysInline,
            mayWantToInline,
            priority,
            callingConvention
            )
        {
            // Only parameters is checked; nativeParameterNames is enumerated below without a
            // check, so a null there throws on ToArray.
            Verifier.VerifyArgumentIsNotNull(parameters, "parameters");

            _connectorPaneSettings = connectorPaneSettings;
            // A null settings array becomes empty, so later SequenceEqual, Clone and Aggregate
            // calls never see null.
            _parameterSettings = parameterSettings ?? new uint[0];
            // The names are copied into a new array, so later changes to the caller's sequence do
            // not change this signature.
            _nativeParameterNames = nativeParameterNames.ToArray();
            _connectorPaneChecksum = connectorPaneChecksum;
            // The mapping is copied, so the caller can go on changing its own instance without
            // changing this signature's equality or hash.
            _compileSignatureClassRuntimeNameMapping = new ClassRuntimeNameMapping(classRuntimeNameMapping);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeCompileSignature" /> structure.
        /// </summary>
        /// <param name="functionName">The function's qualified name.</param>
        /// <param name="parameters">The parameters of the function.</param>
        /// <param name="reentrancy">The reentrancy type.</param>
        /// <param name="isYielding">A value indicating whether this signature is of a yielding function.</param>
        /// <param name="isFunctional">A value indicating whether the function is considered to be a function.
        ///   That is, its reentrancy is preallocated and it observes a restricted set of rules regarding
        ///   parameters.</param>
        /// <param name="threadAffinity">The thread affinity of the function.</param>
        /// <param name="shouldAlwaysInline">A value indicating if the function should always be inlined into a caller.</param>
        /// <param name="mayWantToInline">A value indicating whether this function MAY want to be inlined into a caller.  This differs from ShouldAlwaysBeInlined
        /// in that in the case of a conflict between different calls sites, this value should win.</param>
        /// <param name="priority">The compileSignature priority.</param>
        /// <param name="callingConvention">The calling convention.</param>
        /// <param name="connectorPaneSettings">The VI Connector Pane settings used to check for a valid native connector pane.</param>
        /// <param name="parameterSettings">Settings for each VI parameter terminal used to check for a valid native connector pane.</param>
        /// <param name="nativeParameterNames">Names for each VI parameter terminal used to check for a valid native connector pane.</param>
        /// <param name="connectorPaneChecksum">Checksum of the VI Connector Pane used to check if the native connector pane might be out of date.</param>
        /// <param name="classRuntimeNameMapping">Class runtime name mapping for the output of the backend compile.</param>           
        public NativeCompileSignature(
            ExtendedQualifiedName functionName,
            IEnumerable<CompileSignatureParameter> parameters,
            Reentrancy reentrancy,
            bool isYielding,
            bool isFunctional,
            ThreadAffinity threadAffinity,
            bool shouldAlwaysInline,
            bool mayWantToInline,
            ExecutionPriority priority,
            CallingConvention callingConvention,
            uint connectorPaneSettings,
            uint[] parameterSettings,
            IEnumerable<string> nativeParameterNames,
            int connectorPaneChecksum,
            ClassRuntimeNameMapping classRuntimeNameMapping)
            : this(
            functionName,
            parameters,
            reentrancy,
            isYielding,
            isFunctional,
            threadAffinity,
            shouldAlwaysInline,
            mayWantToInline,
            priority,
            callingConvention,
            new ConnectorPaneSettings(connectorPaneSettings),
            parameterSettings,
            nativeParameterNames,
            connectorPaneChecksum,
            classRuntimeNameMapping
            )
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeCompileSignature" /> structure.  This constructor also supports a default value for connectorPaneChecksum and
        /// connectorPaneSettings, which will always allow check a NativeVI out and treat it as current.
        /// </summary>
        /// <param name="functionName">The function's qualified name.</param>
        /// <param name="parameters">The parameters of the function.</param>
        /// <param name="reentrancy">The reentrancy type.</param>
        /// <param name="isYielding">A value indicating whether this signature is of a yielding function.</param>
        /// <param name="isFunctional">A value indicating whether the function is considered to be a function.
        ///   That is, its reentrancy is preallocated and it observes a restricted set of rules regarding
        ///   parameters.</param>
        /// <param name="threadAffinity">The thread affinity of the function.</param>
        /// <param name="shouldAlwaysInline">A value indicating if the function should always be inlined into a caller.</param>
        /// <param name="mayWantToInline">A value indicating whether this function MAY want to be inlined into a caller.  This differs from ShouldAlwaysBeInlined
        /// in that in the case of a conflict between different calls sites, this value should win.</param>
        /// <param name="priority">The compileSignature priority.</param>
        /// <param name="callingConvention">The calling convention.</param>
        /// <param name="nativeParameterNames">Names for each VI parameter terminal used to check for a valid native connector pane.</param>
        /// <param name="classRuntimeNameMapping">Class runtime name mapping for the output of the backend compile.</param>           
        public NativeCompileSignature(
            ExtendedQualifiedName functionName, IEnumerable<CompileSignatureParameter> parameters,
            Reentrancy reentrancy, bool isYielding, bool isFunctional, ThreadAffinity threadAffinity,
            bool shouldAlwaysInline, bool mayWantToInline, ExecutionPriority priority, CallingConvention callingConvention,
            IEnumerable<string> nativeParameterNames, ClassRuntimeNameMapping classRuntimeNameMapping)
            : this(
            functionName,
            parameters,
            reentrancy,
            isYielding,
            isFunctional,
            threadAffinity,
            shouldAlwaysInline,
            mayWantToInline,
            priority,
            callingConvention,
            512u,
            null,
            nativeParameterNames,
            0,
            classRuntimeNameMapping
            )
        {
        }

        /// <summary>
        /// Fill in a class runtime name mapping for the ehex value of a class data type to its UTF8 string if it does not already
        /// exist.
        /// </summary>
        /// <param name="vi">VI that need to calculate the signature for which it needs to create a
        /// class runtime name mapping</param>
        /// <param name="classRuntimeNameMapping">Exists class runtime name mapping for some NITypes</param>
        /// <param name="cache">The persistent compile cache.</param>
        public static ClassRuntimeNameMapping FillClassRuntimeNameMapping(
            DfirRoot vi,
            ClassRuntimeNameMapping classRuntimeNameMapping,
            IPersistentCache cache)
        {
            // Works on a copy, so the caller's mapping is left unchanged.
            ClassRuntimeNameMapping newClassRuntimeNameMapping = new ClassRuntimeNameMapping(classRuntimeNameMapping);

            NativeSourceBasedTypeInfoAggregator typeInfoAggregator =
                new NativeSourceBasedTypeInfoAggregator(vi.SignatureDependencies, cache, newClassRuntimeNameMapping);
            // Only data items on the connector pane take part, because only those appear in the
            // signature.
            foreach (DataItem item in vi.DataItems.Where(item => item.IsOnConnectorPane))
            {
                foreach (NIType type in FindPublicUserDefinedClassesAndAncestors.Find(item.DataType, typeInfoAggregator))
                {
                    // Each public user-defined class, together with its ancestors, found in the
                    // item's type is cached in the aggregator's mapping.
                    typeInfoAggregator.CacheClassRuntimeName(type);
                }
            }

            // The aggregator's mapping is returned, which may not be the copy made above.
            newClassRuntimeNameMapping = typeInfoAggregator.ClassRuntimeNameMapping;
            return newClassRuntimeNameMapping;
        }

        /// <summary>
        /// Gets the settings of the ConnectorPane. 
        /// </summary>
        /// <value>The VI Connector Pane settings.</value>
        public ConnectorPaneSettings ConnectorPaneSettings
        {
            get { return _connectorPaneSettings; }
        }

        /// <summary>
        /// Gets the content of the Connector Pane. 
        /// </summary>
        /// <returns>The Connector Pane settings.</returns>
        public uint[] GetParameterSettings()
        {
            // Returns a copy so callers cannot change the array that equality and hashing rely on.
            return (uint[])_parameterSettings.Clone();
        }

        /// <summary>
        /// Gets the hashcode for checking whether the Connector Pane changed or not.  
        /// </summary>
        /// <value>The Connector Pane checksum.</value>
        public int ConnectorPaneChecksum
        {
            get { return _connectorPaneChecksum; }
        }

        /// <summary>
        /// Class runtime names of this function's signature.  Used to resolve name conflicts.
        /// </summary>
        public ICopyOnlyClassRuntimeNameMapping SignatureClassRuntimeNameMapping
        {
            get
            {
                return _compileSignatureClassRuntimeNameMapping;
            }
        }

        /// <summary>
        /// Gets the native parameter names.
        /// </summary>
        /// <returns></returns>
        public string[] GetNativeParameterNames()
        {
            // Returns a copy for the same reason as GetParameterSettings.
            return (string[])_nativeParameterNames.Clone();
        }

        /// <summary>
        /// Structs the native connector pane info.
        /// </summary>
        /// <returns></returns>
        internal NativeConnectorPaneInfo CreateNativeConnectorPaneInfo()
        {
            // The struct is given the internal arrays themselves, not copies, so it must not
            // change them.
            return new NativeConnectorPaneInfo(
                this.ConnectorPaneSettings, 
                _parameterSettings, 
                _nativeParameterNames, 
                _connectorPaneChecksum);
        }

        /// <summary>
        /// Returns a <see cref="String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Lists only the parameter settings, each with a leading comma: {1, 256} gives
            // ",1,256"; an empty array gives an empty string.
            return _parameterSettings.Aggregate(string.Empty, (a, b) => a + "," + b);
        }


        /// <summary>
        /// Indicates whether the current instance of <see cref="NativeCompileSignature" /> is equal to another object.
        /// </summary>
        /// <param name="other">Another <see cref="NativeCompileSignature" /> to compare to this instance.</param>
        /// <returns>
        /// Returns true if the current instance of <see cref="NativeCompileSignature" /> is equal to another object of the same type.
        /// </returns>
        public bool Equals(NativeCompileSignature other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return EqualsFields(other);
        }

        /// <summary>
        /// Checks whether the fields are same between the two signatures.
        /// </summary>
        /// <param name="other">The other signature to compare to.</param>
        /// <returns>True if the fields are the same.</returns>
        protected override bool EqualsFields(CompileSignature other)
        {
            // A base signature that is not a NativeCompileSignature never equals this one.
            NativeCompileSignature that = other as NativeCompileSignature;
            if (ReferenceEquals(that, null))
            {
                return false;
            }

            // The reference checks are a shortcut before the element-by-element comparison; arrays
            // are compared by content, not by identity.
            return base.EqualsFields(other)
                && that.ConnectorPaneSettings == this.ConnectorPaneSettings
                && (that._parameterSettings == _parameterSettings || that._parameterSettings.SequenceEqual(_parameterSettings))
                && that._connectorPaneChecksum == _connectorPaneChecksum
                && (that._nativeParameterNames == _nativeParameterNames || that._nativeParameterNames.SequenceEqual(_nativeParameterNames))
                && _compileSignatureClassRuntimeNameMapping.Equals(that._compileSignatureClassRuntimeNameMapping);
        }

        /// <summary>
        /// Indicates whether this instance is equal to another object.
        /// </summary>
        /// <param name="obj">The object to compare to this instance.</param>
        /// <returns>True if the object is an equal <see cref="NativeCompileSignature" />.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as NativeCompileSignature);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Nests the combines in a fixed order; changing the order changes every hash. The
            // arrays are passed whole, so they are hashed however that overload treats them.
            return HashCodeHelper.CombineHashCodes(
                HashCodeHelper.CombineHashCodes(
                    HashCodeHelper.CombineHashCodes(
                        HashCodeHelper.CombineHashCodes(
                            HashCodeHelper.CombineHashCodes(base.GetHashCode(), this.ConnectorPaneSettings.GetHashCode()),
                            _parameterSettings),
                        _nativeParameterNames),
                    _compileSignatureClassRuntimeNameMapping.GetHashCode()),
                _connectorPaneChecksum.GetHashCode());
        }

        /// <summary>
        /// Checks whether two NativeCompileSignatures are equal to another object.
        /// </summary>
        /// <param name="left">Left side compared object</param>
        /// <param name="right">Right side compared object</param>
        /// <returns>
        /// True if the object is equal to a NativeCompileSignature
        /// </returns>
        public static bool operator ==(NativeCompileSignature left, NativeCompileSignature right)
        {
            // Object.Equals handles null on either side before calling the virtual Equals, so two
            // nulls are equal and the operators never dereference null.
            return Object.Equals(left, right);
        }

        /// <summary>
        /// Checks whether two NativeCompileSignatures are not equal to another object.
        /// </summary>
        /// <param name="left">Left side compared object</param>
        /// <param name="right">Right side compared object</param>
        /// <returns>
        /// True if the object is not equal to a NativeCompileSignature
        /// </returns>
        public static bool operator !=(NativeCompileSignature left, NativeCompileSignature right)
        {
            return !Object.Equals(left, right);
        }

        #region Serialization
        /// <summary>
        /// Initializes a new instance of the <see cref="NativeCompileSignature"/> class 
        /// using the specified serialized data
        /// </summary>
        /// <param name="info">The serialized data</param>
        /// <param name="context">The serialization context</param>
        protected NativeCompileSignature(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The three arrays are marked NonSerialized, so they are not written automatically;
            // the keys read here must match those written in GetObjectData.
            _connectorPaneSettings = (ConnectorPaneSettings)info.GetValue("ConnectorPaneSettings", typeof(ConnectorPaneSettings));
            _parameterSettings = (uint[])info.GetValue("_parameterSettings", typeof(uint[]));
            _nativeParameterNames = (string[])info.GetValue("_nativeParameterNames", typeof(string[]));
            _connectorPaneChecksum = (int)info.GetValue("_connectorPaneChecksum", typeof(int));
            // Data written under the older key "_compileSignatureTypeToRuntimeName" is looked for
            // first; because GetValue throws on a missing key, the entries are scanned instead.
            bool loaded = false;
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                if (entry.Name.Equals("_compileSignatureTypeToRuntimeName"))
                {
                    List<KeyValuePair<string, string>> typeMapping = (List<KeyValuePair<string, string>>)entry.Value;
                    _compileSignatureClassRuntimeNameMapping = new ClassRuntimeNameMapping();
                    _compileSignatureClassRuntimeNameMapping.FillFromLegacySerializedData(typeMapping, context);
                    loaded = true;
                    // Stops at the first matching entry; later entries are not needed.
                    break;
                }
            }

            // If the older key is absent, the mapping is read from the key that GetObjectData
            // writes.
            if (!loaded)
            {
                _compileSignatureClassRuntimeNameMapping =
                    ClassRuntimeNameMapping.CreateFromSerializedData("_nativeViCompileSignatureClassRuntimeNameMapping", info);
            }
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("ConnectorPaneSettings", this.ConnectorPaneSettings);
            info.AddValue("_parameterSettings", _parameterSettings);
            info.AddValue("_nativeParameterNames", _nativeParameterNames);
            info.AddValue("_connectorPaneChecksum", _connectorPaneChecksum);

            // Only the current key is written, so data from this version is always read through
            // the non-legacy path.
            info.AddValue("_nativeViCompileSignatureClassRuntimeNameMapping", _compileSignatureClassRuntimeNameMapping.GetSerializableData());
        }
        #endregion //serialization

        #region Backwards Compatibility

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeCompileSignature"/> class
        /// </summary>
        /// <param name="functionName">The function's qualified name.</param>
        /// <param name="parameters">The parameters of the function.</param>
        /// <param name="reentrancy">The reentrancy type.</param>
        /// <param name="isYielding">A value indicating whether this signature is of a yielding function.</param>
        /// <param name="isFunctional">A value indicating whether the function is considered to be a function.
        ///   That is, its reentrancy is preallocated and it observes a restricted set of rules regarding
        ///   parameters.</param>
        /// <param name="threadAffinity">The thread affinity of the function.</param>
        /// <param name="shouldAlwaysInline">A value indicating if the function should always be inlined into a caller.</param>
        /// <param name="mayWantToInline">A value indicating whether this function MAY want to be inlined into a caller.  This differs from ShouldAlwaysBeInlined
        /// in that in the case of a conflict between different calls sites, this value should win.</param>
        /// <param name="priority">The compileSignature priority.</param>
        /// <param name="callingConvention">The calling convention.</param>
        /// <param name="connectorPaneSettings">The VI Connector Pane settings.</param>
        /// <param name="parameterSettings">Settings for each VI parameter terminal.</param>
        /// <param name="nativeParameterNames">Names for each VI parameter terminal.</param>
        /// <param name="connectorPaneChecksum">Checksum of the VI Connector Pane.</param>
        /// <param name="typeToRuntimeName">Dictionary, mapping NITypes to the UTF8 encoding of their EHEX values.</param>
        [Obsolete("Only kept around for Armadillo/CardassiaB compatibility")]
        public NativeCompileSignature(
            ExtendedQualifiedName functionName,
            IEnumerable<CompileSignatureParameter> parameters,
            Reentrancy reentrancy,
            bool isYielding,
            bool isFunctional,
            ThreadAffinity threadAffinity,
            bool shouldAlwaysInline,
            bool mayWantToInline,
            ExecutionPriority priority,
            CallingConvention callingConvention,
            ConnectorPaneSettings connectorPaneSettings,
            uint[] parameterSettings,
            IEnumerable<string> nativeParameterNames,
            int connectorPaneChecksum,
            Dictionary<NIType, string> typeToRuntimeName)
            : base(
            functionName,
            parameters,
            reentrancy,
            isYielding,
            isFunctional,
            threadAffinity,
            shouldAlwaysInline,
            mayWantToInline,
            priority,
            callingConvention
            )
        {
            Verifier.VerifyArgumentIsNotNull(parameters, "parameters");

            _connectorPaneSettings = connectorPaneSettings;
            // Same null handling as the main constructor: null settings become an empty array.
            _parameterSettings = parameterSettings ?? new uint[0];
            _nativeParameterNames = nativeParameterNames.ToArray();
            _connectorPaneChecksum = connectorPaneChecksum;

            _compileSignatureClassRuntimeNameMapping = new ClassRuntimeNameMapping();

            // Copies each entry; a null dictionary throws here.
            foreach (KeyValuePair<NIType, string> kvp in typeToRuntimeName)
            {
                _compileSignatureClassRuntimeNameMapping[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeCompileSignature" /> structure.
        /// </summary>
        /// <param name="functionName">The function's qualified name.</param>
        /// <param name="parameters">The parameters of the function.</param>
        /// <param name="reentrancy">The reentrancy type.</param>
        /// <param name="isYielding">A value indicating whether this signature is of a yielding function.</param>
        /// <param name="isFunctional">A value indicating whether the function is considered to be a function.
        ///   That is, its reentrancy is preallocated and it observes a restricted set of rules regarding
        ///   parameters.</param>
        /// <param name="threadAffinity">The thread affinity of the function.</param>
        /// <param name="shouldAlwaysInline">A value indicating if the function should always be inlined into a caller.</param>
        /// <param name="mayWantToInline">A value indicating whether this function MAY want to be inlined into a caller.  This differs from ShouldAlwaysBeInlined
        /// in that in the case of a conflict between different calls sites, this value should win.</param>
        /// <param name="priority">The compileSignature priority.</param>
        /// <param name="callingConvention">The calling convention.</param>
        /// <param name="connectorPaneSettings">The VI Connector Pane settings used to check for a valid native connector pane.</param>
        /// <param name="parameterSettings">Settings for each VI parameter terminal used to check for a valid native connector pane.</param>
        /// <param name="nativeParameterNames">Names for each VI parameter terminal used to check for a valid native connector pane.</param>
        /// <param name="connectorPaneChecksum">Checksum of the VI Connector Pane used to check if the native connector pane might be out of date.</param>
        /// <param name="typeToRuntimeName">Dictionary, mapping NITypes to the UTF8 encoding of their EHEX values.</param>
        [Obsolete("Only kept around for Armadillo/CardassiaB compatibility")]
        public NativeCompileSignature(
            ExtendedQualifiedName functionName,
            IEnumerable<CompileSignatureParameter> parameters,
            Reentrancy reentrancy,
            bool isYielding,
            bool isFunctional,
            ThreadAffinity threadAffinity,
            bool shouldAlwaysInline,
            bool mayWantToInline,
            ExecutionPriority priority,
            CallingConvention callingConvention,
            uint connectorPaneSettings,
            uint[] parameterSettings,
            IEnumerable<string> nativeParameterNames,
            int connectorPaneChecksum,
            Dictionary<NIType, string> typeToRuntimeName)
            : this(
            functionName,
            parameters,
            reentrancy,
            isYielding,
            isFunctional,
            threadAffinity,
            shouldAlwaysInline,
            mayWantToInline,
            priority,
            callingConvention,
            new ConnectorPaneSettings(connectorPaneSettings),
            parameterSettings,
            nativeParameterNames,
            connectorPaneChecksum,
            typeToRuntimeName
            )
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeCompileSignature" /> structure.  This constructor also supports a default value for connectorPaneChecksum and
        /// connectorPaneSettings, which will always allow check a NativeVI out and treat it as current.
        /// </summary>
        /// <param name="functionName">The function's qualified name.</param>
        /// <param name="parameters">The parameters of the function.</param>
        /// <param name="reentrancy">The reentrancy type.</param>
        /// <param name="isYielding">A value indicating whether this signature is of a yielding function.</param>
        /// <param name="isFunctional">A value indicating whether the function is considered to be a function.
        ///   That is, its reentrancy is preallocated and it observes a restricted set of rules regarding
        ///   parameters.</param>
        /// <param name="threadAffinity">The thread affinity of the function.</param>
        /// <param name="shouldAlwaysInline">A value indicating if the function should always be inlined into a caller.</param>
        /// <param name="mayWantToInline">A value indicating whether this function MAY want to be inlined into a caller.  This differs from ShouldAlwaysBeInlined
        /// in that in the case of a conflict between different calls sites, this value should win.</param>
        /// <param name="priority">The compileSignature priority.</param>
        /// <param name="callingConvention">The calling convention.</param>
        /// <param name="nativeParameterNames">Names for each VI parameter terminal used to check for a valid native connector pane.</param>
        /// <param name="typeToRuntimeName">Dictionary, mapping NITypes to the UTF8 encoding of their EHEX values.</param>
        [Obsolete("Only kept around for Armadillo/CardassiaB compatibility")]
        public NativeCompileSignature(
            ExtendedQualifiedName functionName,
            IEnumerable<CompileSignatureParameter> parameters,
            Reentrancy reentrancy,
            bool isYielding,
            bool isFunctional,
            ThreadAffinity threadAffinity,
            bool shouldAlwaysInline,
            bool mayWantToInline,
            ExecutionPriority priority,
            CallingConvention callingConvention,
            IEnumerable<string> nativeParameterNames,
            Dictionary<NIType, string> typeToRuntimeName)
            : this(
            functionName,
            parameters,
            reentrancy,
            isYielding,
            isFunctional,
            threadAffinity,
            shouldAlwaysInline,
            mayWantToInline,
            priority,
            callingConvention,
            512u,
            null,
            nativeParameterNames,
            0,
            typeToRuntimeName
            )
        {
        }

        /// <summary>
        /// Fill in a class runtime name mapping for the ehex value of a class data type to its UTF8 string if it does not already
        /// exist.
        /// </summary>
        /// <param name="vi">VI that need to calculate the signature for which it needs to create a
        /// class runtime name mapping</param>
        /// <param name="typeToRuntimeNameMapping">Existing class runtime name mappting for some NITypes</param>
        /// <param name="cache">The persistent compile cache.</param>
        [Obsolete("Only kept around for Armadillo/CardassiaB compatibility")]
        public static Dictionary<NIType, string> FillTypeToRuntimeName(
            DfirRoot vi,
            Dictionary<NIType, string> typeToRuntimeNameMapping,
            IPersistentCache cache)
        {
            // Converts the dictionary into a mapping so the main fill method can be reused.
            ClassRuntimeNameMapping existingClassRuntimeNameMapping = new ClassRuntimeNameMapping();
            foreach (KeyValuePair<NIType, string> kvp in typeToRuntimeNameMapping)
            {
                existingClassRuntimeNameMapping[kvp.Key] = kvp.Value;
            }

            ClassRuntimeNameMapping newClassRuntimeNameMapping = FillClassRuntimeNameMapping(vi, existingClassRuntimeNameMapping, cache);

            // Reverse lookup from runtime name to type; if two types share one runtime name, the
            // last one enumerated wins.
            Dictionary<string, NIType> runtimeNameToTypeMapping = new Dictionary<string, NIType>();
            foreach (KeyValuePair<NIType, string> kvp in typeToRuntimeNameMapping)
            {
                runtimeNameToTypeMapping[kvp.Value] = kvp.Key;
            }

            Dictionary<NIType, string> typeToRuntimeName = new Dictionary<NIType, string>();

            // Only runtime names already present in the input map back to a type, so names newly
            // added by the fill are dropped from the result.
            foreach (KeyValuePair<string, string> pair in newClassRuntimeNameMapping.GetSerializableData())
            {
                string runtimeName = pair.Value;
                NIType type;
                if (runtimeNameToTypeMapping.TryGetValue(runtimeName, out type))
                {
                    typeToRuntimeName[type] = runtimeName;
                }
            }

            return typeToRuntimeName;
        }
        #endregion

    }

    /// <summary>
    /// Native Connector Pane Information
    /// </summary>
    internal struct NativeConnectorPaneInfo : IEquatable<NativeConnectorPaneInfo>
    {
        private readonly ConnectorPaneSettings _connectorPaneSettings;
        private readonly uint[] _parameterSettings;
        private readonly int _connectorPaneChecksum;
        private readonly string[] _parameterNames;

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeConnectorPaneInfo"/> struct.
        /// </summary>
        /// <param name="connectorPaneSettings">The connector pane settings.</param>
        /// <param name="parameterSettings">The parameter settings.</param>
        /// <param name="connectorPaneChecksum">The connector pane checksum.</param>
        /// <param name="parameterNames">The parameter names.</param>
        public NativeConnectorPaneInfo(
            ConnectorPaneSettings connectorPaneSettings,
            uint[] parameterSettings,
            string[] parameterNames,
            int connectorPaneChecksum )
        {
            _connectorPaneSettings = connectorPaneSettings;
            _parameterSettings = parameterSettings;
            _parameterNames = parameterNames;
            _connectorPaneChecksum = connectorPaneChecksum;
        }

        /// <summary>
        /// Gets the connector pane settings.
        /// </summary>
        /// <value>The connector pane settings.</value>
        public ConnectorPaneSettings ConnectorPaneSettings
        {
            get { return _connectorPaneSettings; }
        }

        /// <summary>
        /// Gets the connector pane checksum.
        /// </summary>
        /// <value>The connector pane checksum.</value>
        public int ConnectorPaneChecksum
        {
            get { return _connectorPaneChecksum; }
        }

        /// <summary>
        /// Determines whether the specified settings are output from parameter settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>
        /// 	<c>true</c> if the specified settings are output from parameter settings otherwise, <c>false</c>.
        /// </returns>
        public static bool IsOutputFromParameterSettings(uint settings)
        {
            // Bit 0x100 marks an output; for example, 0x8100 is an output passed by value copy.
            return (settings & 0x100) != 0;
        }

        /// <summary>
        /// Gets the parameter passing rule from parameter settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        public static NIParameterPassingRule GetParameterPassingRuleFromParameterSettings(uint settings)
        {
            // Bit 0x8000 selects value copy; without it the rule is reference.
            if ((settings & 0x8000) != 0)
            {
                return NIParameterPassingRule.ValueCopy;
            }
            return NIParameterPassingRule.Reference;
        }

        /// <summary>
        /// Gets the default parameter settings.
        /// </summary>
        /// <param name="isOutput">if set to <c>true</c> if the VI parameter is an output; otherwise, <c>false</c>.
        /// </param>
        /// <param name="parameterPassingRule">
        /// The <see cref="NIParameterPassingRule"/> of the original parameter terminal.
        /// </param>
        /// <returns>The VI Parameter settings</returns>
        public static uint GetDefaultParameterSettings(
            bool isOutput,
            NIParameterPassingRule parameterPassingRule)
        {
            // Builds the settings with the same bits that the two decoders above read, so encode
            // and decode must stay in step.
            uint parameterSettings = isOutput ? 0x100u : 0;

            // Only ValueCopy sets a bit; any other rule decodes as Reference.
            switch (parameterPassingRule)
            {
                case NIParameterPassingRule.ValueCopy:
                {
                    parameterSettings |= 0x8000;
                    break;
                }
            }

            return parameterSettings;
        }

        /// <summary>
        /// Gets the parameter settings from the settings matchinga ConnectorPane, unless none exists, in which case the defaults are used.
        /// </summary>
        /// <param name="index">The index into the settings array.</param>
        /// <param name="isOutput">if true the the settings for an output parameter are expected.</param>
        /// <param name="parameterPassingRule">
        /// The <see cref="NIParameterPassingRule"/> of the original parameter terminal.
        /// </param>
        /// <returns>
        /// The parameter settings.
        /// </returns>
        public uint GetParameterSettings(int index, bool isOutput, NIParameterPassingRule parameterPassingRule)
        {
            // Indexes past the stored settings fall back to defaults, which covers the empty array
            // from the default constructors. A negative index is not caught by this check.
            if (index < _parameterSettings.Length)
            {
                return _parameterSettings[index];
            }
            return GetDefaultParameterSettings(isOutput, parameterPassingRule);
        }

        /// <summary>
        /// Gets the name of the connector pane parameter.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The name of the connector pane parameter</returns>
        public string GetParameterName(int index)
        {
            // No bounds fallback here; an index outside the names array throws.
            return _parameterNames[index];
        }

        #region Equality Methods

        /// <summary>
        /// Returns a value indicating whether this instance is equal to another <see cref="NativeConnectorPaneInfo"/> instance.
        /// </summary>
        /// <param name="other">The other <see cref="NativeConnectorPaneInfo"/> to which to compare this instance.</param>
        /// <returns>True if instance is equal to the specified right side instance; otherwise, False.</returns>
        public bool Equals(NativeConnectorPaneInfo other)
        {
            // Arrays are compared by content, and a struct built with null arrays throws here.
            return _connectorPaneSettings == other._connectorPaneSettings
                &&_parameterSettings.SequenceEqual(other._parameterSettings)
                && _parameterNames.SequenceEqual(other._parameterNames)
                && _connectorPaneChecksum == other._connectorPaneChecksum;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this object.</param>
        /// <returns>
        ///     True if the current object is equal to the <paramref name="obj" /> parameter; 
        ///     otherwise, False.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is NativeConnectorPaneInfo && Equals((NativeConnectorPaneInfo)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        public override int GetHashCode()
        {
            int hashCode;

            unchecked
            {
                hashCode = _connectorPaneSettings.GetHashCode();

                // The arrays are hashed element by element, to match the content comparison in
                // Equals.
                foreach (uint parameterSetting in _parameterSettings)
                {
                    hashCode = HashCodeHelper.CombineHashCodes(hashCode, parameterSetting.GetHashCode());
                }

                foreach (string parameterName in _parameterNames)
                {
                    hashCode = HashCodeHelper.CombineHashCodes(hashCode, parameterName.GetHashCode());
                }

                hashCode = HashCodeHelper.CombineHashCodes(hashCode, _connectorPaneChecksum.GetHashCode());
            }
            return hashCode;
        }

        /// <summary>
        /// Checks whether two NativeConnectorPaneInfo are equal..
        /// </summary>
        /// <param name="left">Left side compared object</param>
        /// <param name="right">Right side compared object</param>
        /// <returns>
        /// True if the object is equal to a NativeCompileSignature
        /// </returns>
        public static bool operator ==(NativeConnectorPaneInfo left, NativeConnectorPaneInfo right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Checks whether two NativeConnectorPaneInfo are not equal.
        /// </summary>
        /// <param name="left">Left side compared object</param>
        /// <param name="right">Right side compared object</param>
        /// <returns>
        /// True if the object is not equal to a NativeCompileSignature
        /// </returns>
        public static bool operator !=(NativeConnectorPaneInfo left, NativeConnectorPaneInfo right)
        {
            return !left.Equals(right);
        }
        #endregion
    }
}
