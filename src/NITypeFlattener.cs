using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Marshaling;
using NationalInstruments.Restricted;
using NationalInstruments.Restricted.NativeTarget;
using System;

namespace NationalInstruments.NativeTarget
{
  /// <summary>
  /// Helper object for flattening NIType to NIC
  /// </summary>
  public sealed class NITypeFlattener : ITargetTypeSerializer, IDisposable
  {
    /// <summary>
    /// The current application major version that the <see cref="NITypeFlattener"/> will represent.
    /// </summary>
    public const int CurrentApplicationVersion = -1;
    /// <summary>
    /// This value is passed only to the typed-variant flattening. The default constructors use
    /// CurrentApplicationVersion (-1).
    /// </summary>
    private readonly int _majorApplicationVersion;

    private LocalNativeExecutionTarget _defaultContextWrapper;
    private IJsonTypeSerialization _typeSerializer;

    /// <summary>
    /// Constructor place-holder
    /// </summary>
    public NITypeFlattener()
      : this(CurrentApplicationVersion, JsonTypeSerialization.Default)
    {
    }

    /// <summary>
    /// Constructor place-holder
    /// </summary>
    public NITypeFlattener(IJsonTypeSerialization serializer)
      : this(CurrentApplicationVersion, serializer)
    {
    }

    /// <summary>
    /// Constructor place-holder
    /// </summary>
    public NITypeFlattener(int majorApplicationVersion, IJsonTypeSerialization serializer)
    {
      _majorApplicationVersion = majorApplicationVersion;
      // A null serializer falls back to JsonTypeSerialization.Default.
      _typeSerializer = serializer ?? JsonTypeSerialization.Default;

      // This target has an empty name and stub delegates, and serves only to supply the LVContext
      // used for flattening. The instance owns it and uninitializes it in Dispose.
      _defaultContextWrapper = new LocalNativeExecutionTarget(
        NationalInstruments.Core.QualifiedName.Empty,
              null,
              String.Empty,
              null,
        _typeSerializer,
        () => { return string.Empty; },
        (name) => { return String.Empty; },
        () => { return false; },
        (name) => { return false; }
        );
      // The target is initialized here so that LVContext is usable by the first flatten call.
      _defaultContextWrapper.Initialize();
    }

    /// <summary>
    /// Class destructor if the object has not been disposed
    /// </summary>
    ~NITypeFlattener()
    {
      // The finalizer passes false, so the native target is uninitialized only through an explicit
      // Dispose.
      Dispose(false);
    }

    /// <summary>
    /// IDisposable.Dispose implementation
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool isDisposing)
    {
      if (isDisposing)
      {
        _defaultContextWrapper.Uninitialize();
        _defaultContextWrapper = null;
        _typeSerializer = null;
      }
    }

    /// <summary>
    /// Flatten type to a byte array presentation
    /// </summary>
    public static byte[] Flatten(
      NativeLVContext context,
      IJsonTypeSerialization serializer,
      NIType type,
      string overrideTopLevelTypeName)
    {
      var jsonType = JSONSerializer.SerializeNIType(type, serializer);
      var topLevelName = GetTopLevelName(type, overrideTopLevelTypeName);
      return NITypeFlattenerInterop.FlattenJsonEncodedType(context, jsonType, topLevelName);
    }

    /// <summary>
    /// Unflatten a byte array presentation to type
    /// </summary>
    public static NIType Unflatten(NativeLVContext context, IJsonTypeSerialization typeSerializer, byte[] flattenedType)
    {
      return NITypeFlattenerInterop.Unflatten(context, typeSerializer, flattenedType);
    }

    /// <summary>
    /// Creates a Variant out of a type, to create an unflattenable version use <see cref="Flatten"/>
    /// </summary>
    /// <param name="type">NIType to be flattened.</param>
    /// <param name="overrideTopLevelTypeName">Name for the flattened type to override the type name.</param>
    /// <returns>a valid LV <see cref="NationalInstruments.Restricted.Variant"/> byte array</returns>
    public byte[] FlattenAsVariant(
      NIType type,
      string overrideTopLevelTypeName
      )
    {
      // The JSONSerializer, created with an empty QualifiedName, is disposed once the bytes are
      // produced.
      using (var jsonSerializer = new JSONSerializer(this._typeSerializer, new NationalInstruments.Core.QualifiedName()))
      {
        return FlattenAsVariant(
          _defaultContextWrapper.LVContext,
          type,
          jsonSerializer,
          overrideTopLevelTypeName,
          this._majorApplicationVersion
          );
      }
    }

    /// <summary>
    /// Creates a Variant out of a type, to create an unflattenable version use NIType.Flatten
    /// </summary>
    /// <param name="context">The native context</param>
    /// <param name="type">NIType to be flattened.</param>
    /// <param name="overrideTopLevelTypeName">Name for the flattened type to override the type name.</param>
    /// <param name="typeSerializer">The type serializer to use for serializing the type.</param>
    /// <returns>a valid LV <see cref="NationalInstruments.Restricted.Variant"/> byte array</returns>
    public static byte[] FlattenAsVariant(
      NativeLVContext context,
      NIType type,
      string overrideTopLevelTypeName,
      IJsonTypeSerialization typeSerializer
      )
    {
      using (var jsonSerializer = new JSONSerializer(typeSerializer, new NationalInstruments.Core.QualifiedName()))
      {
        return FlattenAsVariant(
          context,
          type,
          jsonSerializer,
          overrideTopLevelTypeName,
          CurrentApplicationVersion);
      }
    }

    /// <summary>
    /// Private version for flattening a native NIType as a typed variant
    /// </summary>
    private static byte[] FlattenAsVariant(
      NativeLVContext context,
      NIType type,
      JSONSerializer serializer,
      string overrideTopLevelTypeName,
      int majorApplicationVersion
      )
    {
      Verifier.VerifyArgumentIsNotNull(serializer, nameof(serializer));

      var jsonType = JSONSerializer.SerializeNIType(type, serializer.TypeSerializer);
      var topLevelName = GetTopLevelName(type, overrideTopLevelTypeName);
      return NITypeFlattenerInterop.FlattenJsonEncodedTypeAsTypedVariant(
        context,
        jsonType,
        topLevelName,
        majorApplicationVersion);
    }

    /// <summary>
    /// Extracts a type from a variant, should avoid this function when possible since it is not lossless.
    /// </summary>
    /// <param name="flattenedVariant">Must be a a valid LV <see cref="NationalInstruments.Restricted.Variant"/> byte array</param>
    /// <returns>NIType of the input type</returns>
    /// <remarks>
    /// Since LV Variant does not store the type actualized from the buffer this function will discard the inner
    /// typedef if it encounters it.  Variant should be used when encoding the typedef is important to the semantics.
    /// </remarks>
    public NIType ExtractTypeFromFlattenedVariant(byte[] flattenedVariant)
    {
      return ExtractTypeFromFlattenedVariant(
        _defaultContextWrapper.LVContext,
        _typeSerializer,
        flattenedVariant);
    }

    /// <summary>
    /// Extracts a type from a variant, should avoid this function when possible since it is not lossless.
    /// </summary>
    /// <param name="context">The native context</param>
    /// <param name="typeSerializer">The type serializer to use for serializing the variant type.</param>
    /// <param name="flattenedVariant">Must be a a valid LV <see cref="NationalInstruments.Restricted.Variant"/> byte array</param>
    /// <returns>NIType of the input type</returns>
    /// <remarks>
    /// Since LV Variant does not store the type actualized from the buffer this function will discard the inner
    /// typedef if it encounters it.  Variant should be used when encoding the typedef is important to the semantics.
    /// </remarks>
    public static NIType ExtractTypeFromFlattenedVariant(
      NativeLVContext context,
      IJsonTypeSerialization typeSerializer,
      byte[] flattenedVariant)
    {
      var type = NITypeFlattenerInterop.ExtractTypeFromFlattenedVariant(context, typeSerializer, flattenedVariant);
      // A typedef is unwrapped to its underlying type unless it is a plugin or encapsulated type.
      // This is why the result can lose the typedef.
      if ((type.IsTypedef()) &&
        (!type.IsPluginType()) &&
        (!type.IsEncapsulated()))
      {
        return type.GetUnderlyingType();
      }
      return type;
    }

    /// <summary>
    /// Helper to compute the default flattened type name
    /// </summary>
    static string GetTopLevelName(NIType type, string overrideName)
    {
      // A non-null override always wins, even an empty one. With a null override, a user-defined
      // named type keeps its own name, and any other type gets an empty name.
      var name = overrideName;
      if (overrideName == null)
      {
        if (!type.IsUserDefinedNamed())
        {
          return String.Empty;
        }
        name = type.GetName();
      }
      return name;
    }

    /// <inheritdoc/>
    public String CreateRuntimeTypeString(NIType type, String topLevelTypeName)
    {
      var flattenedType = Flatten(_defaultContextWrapper.LVContext, _typeSerializer, type, topLevelTypeName);
      // The flattened type bytes are returned as Base64 so they fit in a string.
      return Convert.ToBase64String(flattenedType);
    }

    /// <inheritdoc/>
    public String CreateRuntimeValueString(NIType type, object value)
    {
      var nativeMarshal = new NativeMarshal(NativeExecutionLibrary.Instance, _typeSerializer, _defaultContextWrapper.LVContext);

      using (var nativeDataType = NativeExecutionLibrary.Instance.CreateNativeDataTypeFromNIType(type, _typeSerializer))
      {
        var valuePtr = nativeMarshal.WriteIntoNativeHandle(nativeDataType, value);
        var flattenedData = NativeExecutionLibraryRestricted.FlattenTdrData(nativeDataType, valuePtr);
        NativeExecutionLibrary.Instance.FreeTdrDataBuffer(nativeDataType, valuePtr);
        return Convert.ToBase64String(flattenedData);
      }
    }

    /// <inheritdoc/>
    public object UnflattenToManagedData(string flattenedType, string flattenedValue)
    {
      var writebackContext = _defaultContextWrapper.LVContext;
      var nativeMarshal = new NativeMarshal(NativeExecutionLibrary.Instance, _typeSerializer, writebackContext);
      var flattenedDataBytes = Convert.FromBase64String(flattenedValue);

      using (var nativeDataType = NativeExecutionLibrary.Instance.UnflattenNativeDataType(writebackContext, Convert.FromBase64String(flattenedType)))
      {
        var dataHandle = NativeExecutionLibraryRestricted.AllocateTdrDataBuffer(nativeDataType, false);
        // The whole value buffer is unflattened, starting at offset 0 and covering its full
        // length.
        NativeExecutionLibraryRestricted.UnflattenDataToTdrDataPointer(flattenedDataBytes, flattenedDataBytes.Length, 0, nativeDataType, dataHandle);
        // nativeDataType stays alive until the managed value has been read, because the outer
        // using disposes it only after this block.
        using (var dataBuffer = NativeDataBuffer.CreateNativeDataBuffer(nativeMarshal, dataHandle, nativeDataType))
        {
          // The unflattened data should be a valid C# object, fetch the data using the NativeMarshal
          return dataBuffer.GetManagedValue();
        }
      }
    }
  }
}
