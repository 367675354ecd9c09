using System;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.Restricted.NativeTarget
{
    /// <summary>
    /// Wraps the native flattener so callers see only .NET exceptions: native NIErrorException
    /// failures are rethrown as InvalidOperationException when flattening and as ArgumentException
    /// when unflattening.
    /// </summary>
    public static class NITypeFlattenerInterop
    {
        /// <summary>
        /// Flattens JSON encoded type via native flattener.
        /// </summary>
        /// <param name="context">Native LabVIEW context.</param>
        /// <param name="typeAsJson">Type encoded in JSON.</param>
        /// <param name="topLevelTypeName">Name to use for the type. Any nested types will get a unique name
        /// based on the type name.</param>
        /// <exception cref="ArgumentNullException"><paramref name="typeAsJson"/> is <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException"><paramref name="typeAsJson"/> could not be flattened by the native flattener.</exception>
        /// <returns>Flat type in N1L format.</returns>
        public static byte[] FlattenJsonEncodedType(NativeLVContext context, string typeAsJson, string topLevelTypeName)
        {
            Verifier.VerifyArgumentIsNotNull(typeAsJson, nameof(typeAsJson));

            try
            {
                // The native type is disposed on every path, including the throw for a null TDR
                // pointer and native errors.
                using (var nativeType = NativeExecutionLibraryRestricted.CreateNativeDataTypeFromJsonFlatTDR(typeAsJson, topLevelTypeName, context))
                {
                    // A null TDR pointer means the native side rejected the JSON without raising
                    // NIErrorException, so it is reported as an ArgumentException, which the catch
                    // below does not wrap.
                    if (nativeType.TdrPointer.IsNull())
                    {
                        throw new ArgumentException("Invalid JSON.", nameof(typeAsJson));
                    }

                    return NativeExecutionLibraryRestricted.FlattenNativeDataType(context, nativeType);
                }
            }
            catch (NIErrorException e)
            {
                throw new InvalidOperationException("Could not flatten.", e);
            }
        }

        /// <summary>
        /// Unflattens the specified flat type via the native flattener.
        /// </summary>
        /// <param name="context">Native LabVIEW context.</param>
        /// <param name="typeSerializer">Type serializer to use for "unflattening" any <see cref="NIPluginType"/>s.</param>
        /// <param name="flattenedType">Flat type to unflatten.</param>
        /// <exception cref="ArgumentNullException"><paramref name="flattenedType" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="flattenedType" /> is not a valid flattened type.</exception>
        /// <returns>Unflattened type.</returns>
        public static NIType Unflatten(NativeLVContext context, IJsonTypeSerialization typeSerializer, byte[] flattenedType)
        {
            Verifier.VerifyArgumentIsNotNull(flattenedType, nameof(flattenedType));
            try
            {
                using (var nativeType = NativeExecutionLibraryRestricted.UnflattenNativeDataType(context, flattenedType))
                {
                    // A serializer that is not a NativeJsonTypeSerialization reaches the visitor
                    // as null.
                    var niTypeCreator = new NativeDataTypeToNITypeVisitor(typeSerializer as NativeJsonTypeSerialization);
                    // The visitor must run before NIType is read, and both happen before the
                    // native type is disposed.
                    niTypeCreator.Visit(nativeType);
                    return niTypeCreator.NIType;
                }
            }
            catch (NIErrorException e)
            {
                // Native errors while unflattening are blamed on the input bytes, unlike the
                // flatten methods, which report InvalidOperationException.
                throw new ArgumentException("Invalid flattened type.", nameof(flattenedType), e);
            }
        }

        /// <summary>
        /// Flattens JSON encoded type via native flattener.
        /// </summary>
        /// <param name="context">Native LabVIEW context.</param>
        /// <param name="typeAsJson">Type encoded in JSON.</param>
        /// <param name="topLevelTypeName">Name to use for the type. Any nested types will get a unique name
        /// based on the type name.</param>
        /// <param name="majorApplicationVersion">Major application version of the LabVIEW application in which the resulting variant will run.</param>
        /// <exception cref="ArgumentNullException"><paramref name="typeAsJson"/> is <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException"><paramref name="typeAsJson"/> could not be flattened by the native flattener.</exception>
        /// <returns>Flat type in N1L format.</returns>
        public static byte[] FlattenJsonEncodedTypeAsTypedVariant(NativeLVContext context, string typeAsJson, string topLevelTypeName, int majorApplicationVersion)
        {
            Verifier.VerifyArgumentIsNotNull(typeAsJson, nameof(typeAsJson));

            try
            {
                using (var nativeType = NativeExecutionLibraryRestricted.CreateNativeDataTypeFromJsonFlatTDR(typeAsJson, topLevelTypeName, context))
                {
                    if (nativeType.TdrPointer.IsNull())
                    {
                        throw new ArgumentException("Invalid JSON.", nameof(typeAsJson));
                    }

                    // Same steps as FlattenJsonEncodedType except that the result is a typed
                    // variant targeted at the given major application version.
                    return NativeExecutionLibraryRestricted.FlattenNativeDataTypeAsVariant(context, nativeType, majorApplicationVersion);
                }
            }
            catch (NIErrorException e)
            {
                throw new InvalidOperationException("Could not flatten.", e);
            }
        }

        /// <summary>
        /// Unflattens the specified flat type via the native flattener.
        /// </summary>
        /// <param name="context">Native LabVIEW context.</param>
        /// <param name="typeSerializer">Type serializer to use for "unflattening" any <see cref="NIPluginType"/>s.</param>
        /// <param name="flattenedVariant">Flat type to unflatten.</param>
        /// <exception cref="ArgumentNullException"><paramref name="flattenedVariant" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="flattenedVariant" /> is not valid flattened variant.</exception>
        /// <returns>Unflattened type.</returns>
        public static NIType ExtractTypeFromFlattenedVariant(NativeLVContext context, IJsonTypeSerialization typeSerializer, byte[] flattenedVariant)
        {
            Verifier.VerifyArgumentIsNotNull(flattenedVariant, nameof(flattenedVariant));
            try
            {
                using (var nativeType = NativeExecutionLibraryRestricted.ExtractNativeDataTypeFromFlattenedVariant(context, flattenedVariant))
                {
                    // As in Unflatten, a serializer of any other type reaches the visitor as null.
                    var niTypeCreator = new NativeDataTypeToNITypeVisitor(typeSerializer as NativeJsonTypeSerialization);
                    niTypeCreator.Visit(nativeType);
                    return niTypeCreator.NIType;
                }
            }
            catch (NIErrorException e)
            {
                throw new ArgumentException("Invalid flattened type.", nameof(flattenedVariant), e);
            }
        }
    }
}
