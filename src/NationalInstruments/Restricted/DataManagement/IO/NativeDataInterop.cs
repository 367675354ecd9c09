using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.IO;
using NationalInstruments.DataManagement.SourceModel;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Marshaling;

namespace NationalInstruments.Restricted.DataManagement.IO
{
    /// <summary>
    /// Native call gateway to the Native Code Generator's data API.
    /// This class handles all interactions and type conversions from managed to native and vice versa.
    /// </summary>
    #pragma warning disable 618
    internal class NativeDataInterop
    {
        /// <summary>
        /// Constructs a new NativeDataInterop instance.
        /// </summary>
        /// <param name="serializer">An object to manage NativeTypes (LVTypes) for this interop.</param>
        public NativeDataInterop(IJsonTypeSerialization serializer)
        {
            // Every instance gets its own marshaler tied to the given serializer, while the native
            // delegates below are shared statically.
            _marshaler = new NativeMarshal(NativeRuntimeExecutionLibrary.Instance, serializer, NativeCompilerLibrary.Instance.CompileLVContext);
            // The first construction loads the native entry points. Later instances reuse them.
            InitializeNativeCallDelegatesIfNeeded();
        }

        /// <summary>
        /// Opens a data file.
        /// </summary>
        /// <param name="filePath">The path (including filename) of the file.</param>
        /// <param name="mode">A FileOpenMode that specifies how the file is to be opened.</param>
        /// <param name="timestamp">The root time stamp.</param>
        /// <param name="refNum">An out parameter.  Is assigned an internal data API reference number (nodeRef) that corresponds to an open data API node.</param>
        /// <returns>An error code indicating nominal MgErr.noErr or indicating some error.</returns>
        internal MgErr OpenData(string filePath, FileOpenMode mode, PrecisionDateTime? timestamp, out uint refNum)
        {
            MgErr error;
            IntPtr timestampPtr = IntPtr.Zero;
            try
            {
                if (timestamp != null)
                {
                    // Zeroed native buffer into which the marshaler writes the timestamp. When no
                    // timestamp is given, IntPtr.Zero is passed to the native open instead.
                    timestampPtr = _dsNewPClr(new UIntPtr(16ul));

                    using (var nativeTimestampType = NativeTypeFromNIType(PFTypes.Timestamp))
                    {
                        _marshaler.Write(timestampPtr, nativeTimestampType, timestamp.Value);
                    }
                }

                // The mode enum is narrowed to a 16-bit value to match the I2 marshaling in the
                // delegate.
                error = _openData(filePath, (short) mode, timestampPtr, out refNum);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // Exceptions crossing the native boundary are logged with a per-call id and then
                // rethrown unchanged.
                Log.ReportError(3698262717U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            finally
            {
                // A null pointer is ignored by FreeBuffer, so this is harmless when no timestamp
                // was given or the allocation was never reached.
                FreeBuffer(timestampPtr);
            }
            
            return error;
        }

        /// <summary>
        /// Closes an open native data file.
        /// </summary>
        /// <param name="refNum">The data API reference ID of the file.  Is returned from previous OpenData call.</param>
        internal void CloseData(uint refNum)
        {
            try
            {
                _closeData(refNum);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(2096526077U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Writes pending data changes to the file without closing it.
        /// </summary>
        /// <param name="refNum">The data API reference ID of the file.  Is returned from previous OpenData call.</param>
        internal void FlushData(uint refNum)
        {
            try
            {
                _flushData(refNum);
            }
            catch(Exception ex) when(ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(1318901290U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Writes a piece of data.
        /// </summary>
        /// <param name="refNum">The data API reference ID of the file.  Is returned from previous OpenData call.</param>
        /// <param name="groupName">The name of the data (or group) to which to write to.</param>
        /// <param name="dataName">The name of the existing data sub-Item to write to.</param>
        /// <param name="dataType">The type of the data being passed.</param>
        /// <param name="value">The value to write.  Must match the type specified by dataType.</param>
        /// <param name="flags">A bit field of options.</param>
        /// <returns>An error code indicating nominal MgErr.noErr or indicating some error.</returns>
        internal MgErr WriteData(uint refNum, string groupName, string dataName, NIType dataType,
            object value, uint flags)
        {
            MgErr error;
            SimpleNativeDataBuffer dataBuffer = new SimpleNativeDataBuffer();
            try
            {
                // Only non-encapsulated type definitions are stripped before the native type is
                // built. An unset type is passed through unchanged.
                var bufferType = dataType.IsUnset() ? dataType : dataType.RemoveAllNonEncapsulatedTypeDefinitions();
                dataBuffer = InflateDataBuffer(bufferType);
                // When the value is written, the marshaler fills the inflated default buffer.
                // Otherwise the buffer is reset to the native default for the type.
                if (value != null && value.IsValueForNIType(dataType))
                {
                    _marshaler.Write(dataBuffer.Data, dataBuffer.NativeType, value);
                }
                else
                {
                    NativeRuntimeExecutionLibrary.Instance.ResetToNativeDefaultData(dataBuffer.NativeType, dataBuffer.Data);
                }
                // The native write receives both the type descriptor and the data buffer. The
                // buffer stays owned here and is deflated in the finally block.
                error = _writeData(refNum, groupName, dataName, flags, dataBuffer.NativeType.TdrPointer, dataBuffer.Data);
            }
            catch(Exception ex) when(ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(535433626U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            finally
            {
                // Runs on success, error code and exception alike. A default-constructed buffer
                // has no NativeType, so nothing is released for it.
                DeflateDataBuffer(dataBuffer);
            }
            return error;
        }

        /// <summary>
        /// Reads a piece of data.
        /// </summary>
        /// <param name="refNum">The data API reference ID of the file.  Is returned from previous OpenData call.</param>
        /// <param name="groupName">The name of the data (or group) to which to read from.</param>
        /// <param name="dataName">The name of the existing data sub-Item to read from.</param>
        /// <param name="dataType">The type of the data item to read</param>
        /// <param name="offset">Specify where to start reading along. </param>
        /// <param name="count">How many sub-items to read.  Exceeding the end of the collection pads with defaults.</param>
        /// <param name="flags">A bit field of options.</param>
        /// <returns>An error code indicating nominal MgErr.noErr or indicating some error.</returns>
        internal MgErr ReadData(uint refNum, string groupName, string dataName, NIType? dataType,
            long offset, long count, uint flags, out object value, out bool endOfFile)
        {
            MgErr error;
            SimpleNativeDataBuffer dataBuffer = new SimpleNativeDataBuffer();
            TdrPointer dataTypeOut = TdrPointer.NullTdr;
            IntPtr valuePtr = IntPtr.Zero;
            endOfFile = false;
            value = null;
            
            try
            {
                // Zero-filled slot the size of one pointer, so a read that fails before writing
                // leaves a null data pointer rather than stray bytes.
                valuePtr = _dsNewPClr(new UIntPtr((ulong)IntPtr.Size));
                TdrPointer typePtrIn = TdrPointer.NullTdr;
                // If we're reading String or String1D without type information (because it's a scalar or array of any dimension length), 
                // go through the unstructured path. Otherwise, specify the type so we can treat the String type with fixed size.
                // If we know the type, retrieve it and populate our DataBuffer with what would normally be returned from the NC's "passthrough" behavior.
                if (dataType != null)
                {
                    dataBuffer.NativeType = NativeTypeFromNIType(dataType.Value);
                    typePtrIn = dataBuffer.NativeType.TdrPointer;
                }

                byte byteEof;
                // With a null input type the native side picks the type and reports it through
                // dataTypeOut. With a known type the read uses the caller's layout. Either way the
                // value arrives as a pointer stored in valuePtr.
                error = _readData(refNum, groupName, dataName, flags, typePtrIn, offset, count, valuePtr, out byteEof, out dataTypeOut);
                if(error == MgErr.NoError)
                {
                    // valuePtr is a one-pointer slot. The data buffer is the pointer the native
                    // read stored there, not the slot itself, and it is freed separately in the
                    // finally block.
                    dataBuffer.Data = Marshal.ReadIntPtr(valuePtr);
                    // If we didn't have type information, we need some from the read operation to deserialize the data pointer.
                    if (dataBuffer.NativeType == null)
                    {
                        dataBuffer.NativeType = new NativeDataType(dataTypeOut, _marshaler.InteropLibrary);
                        // The NativeDataType now releases the returned type when the buffer is
                        // deflated, so clearing the local keeps the finally block from deleting
                        // the same native type a second time.
                        dataTypeOut = TdrPointer.NullTdr; // NativeDataType now owns the dataTypeOut pointer.
                    }
                    value = _marshaler.Read(dataBuffer.Data, dataBuffer.NativeType.TdrPointer);
                    // Only a successful read sets endOfFile and value. On any error code they stay
                    // false and null.
                    endOfFile = byteEof != 0;
                }
            }
            catch(Exception ex) when(ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportErrorInternal(1722792638U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            finally
            {
                // The pointer slot is freed first. The data it pointed to is deflated and freed
                // through dataBuffer, which is a copy of the address already read out of the slot.
                FreeBuffer(valuePtr);
                DeflateDataBuffer(dataBuffer);
                // Still set only when the native read returned a type that no NativeDataType took
                // over, for example when the caller supplied a type or the read failed.
                if (dataTypeOut != TdrPointer.NullTdr)
                {
                    NativeRuntimeExecutionLibrary.Instance.DeleteNativeType(dataTypeOut);
                }
            }
            return error;
        }

        /// <summary>
        /// Reads the data type, if any, of the given group or data item.
        /// </summary>
        public MgErr GetDataType(uint refNum, string groupName, string dataName, uint flags, out NIType type)
        {
            // Void is the result whenever no type comes back.
            type = PFTypes.Void;
            MgErr eCode;
            try
            {
                TdrPointer dataTypePtr = TdrPointer.NullTdr;
                eCode = _getDataType(refNum, groupName, dataName, flags, out dataTypePtr);
                // A null type pointer leaves type as Void whatever error code was returned.
                // Non-null types are wrapped and disposed here, which releases them.
                if (dataTypePtr != TdrPointer.NullTdr)
                {
                    using (NativeDataType dataType = new NativeDataType(dataTypePtr, NativeRuntimeExecutionLibrary.Instance))
                    {
                        type = _marshaler.GetNIType(dataType);
                    }
                }
            }
            catch (NotImplementedException)
            {
                eCode = MgErr.NoError;
            }
            catch(Exception ex) when(ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(2148467401U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            return eCode;
        }

        /// <summary>
        /// Retrieves the size of the first dimesion of the data or group.
        /// </summary>
        public MgErr GetDimensionSize(uint refNum, string groupName, string dataName, out long count)
        {
            try
            {
                // The count is passed straight through from the native side, with no conversion.
                return _getDimensionSize(refNum, groupName, dataName, out count);
            }
            catch(Exception ex) when(ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(3320098603U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }            
        }

        /// <summary>
        /// Lists the sub-data members of a group or  data item.
        /// </summary>
        public MgErr ListContents(uint refNum, string groupName, string dataName, uint flags, out string[] contentNames)
        {
            MgErr eCode;
            IntPtr contentsPtrToPtrToSingleStringPtr = IntPtr.Zero;
            // Stays null unless the native call succeeds and the result reads as a string array.
            contentNames = null;
            // Created before the try so the finally block always has a type to deflate with. If
            // this line throws, the method exits before the slot is allocated.
            NativeDataType stringArrayDataType = NativeTypeFromNIType(PFTypes.StringArray1D);
            try
            {
                contentsPtrToPtrToSingleStringPtr  = Marshal.AllocHGlobal(IntPtr.Size);
                //Marshal as null pointer that will get overwritten.
                //Do this to make sure the marshaler function pointers get called with ptr = IntPtr.Zero
                //rather than an allocated GCHandle. 
                Marshal.WriteIntPtr(contentsPtrToPtrToSingleStringPtr, IntPtr.Zero);
                eCode = _listContents(refNum, groupName, dataName, flags, contentsPtrToPtrToSingleStringPtr);
                if(eCode == MgErr.NoError)
                {
                    contentNames = _marshaler.Read(contentsPtrToPtrToSingleStringPtr, stringArrayDataType) as string[];
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(3784563495U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            finally
            {
                // Make sure to eat any NativeDataType memory that was allocated
                _deflateData(stringArrayDataType.TdrPointer, contentsPtrToPtrToSingleStringPtr);
                // The slot came from AllocHGlobal, not from the native allocator, so it must be
                // released with FreeHGlobal and not with FreeBuffer.
                Marshal.FreeHGlobal(contentsPtrToPtrToSingleStringPtr);
                // Disposed last because the deflate call above still needs this type's TdrPointer.
                stringArrayDataType.Dispose();
            }
            return eCode;
        }

        /// <summary>
        /// Sets attributes of a datafile, group or data item. Attributes are additional properties attached to the item.
        /// </summary>
        public MgErr SetDataProperties(uint refNum, string groupName, string dataName,
            string[] propNames, object[] propValues, uint flags)
        {
            MgErr error = MgErr.NoError;
            SimpleNativeDataBuffer propNamesDataBuffer = new SimpleNativeDataBuffer();
            SimpleNativeDataBuffer propValuesDataBuffer = new SimpleNativeDataBuffer();
            try
            {
                propNamesDataBuffer = InflateDataBuffer(PFTypes.StringArray1D);
                _marshaler.Write(propNamesDataBuffer.Data, propNamesDataBuffer.NativeType, propNames);

                propValuesDataBuffer = InflateDataBuffer(PFTypes.VariantArray1D);

                // Each value is wrapped with its own runtime NIType, so the native variant array
                // carries a per-element type. Element order matches propNames by index.
                var boxedPropValues = from propVal in propValues
                    select new NIVariant(propVal, propVal.GetNIType());
                var propValuesArray = boxedPropValues.ToArray();
                
                _marshaler.Write(propValuesDataBuffer.Data, propValuesDataBuffer.NativeType, propValuesArray);

                // The native call takes the array handles themselves, so the first pointer is read
                // out of each inflated buffer rather than passing the buffer address.
                error = _setProps(refNum, groupName, dataName, flags, Marshal.ReadIntPtr(propNamesDataBuffer.Data), Marshal.ReadIntPtr(propValuesDataBuffer.Data));
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(3253154968U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            finally
            {
                DeflateDataBuffer(propNamesDataBuffer);
                DeflateDataBuffer(propValuesDataBuffer);
            }
            return error;
        }

        /// <summary>
        /// Gets attributes of a datafile, group or data item. Attributes are additional properties attached to the item.
        /// Attributes are optionally identified by name in the input propNames array. Null input triggers response of all attributes.
        /// </summary>
        public MgErr GetDataProperties(uint refNum, string groupName, string dataName,
            string[] propNames, uint flags, out string[] foundPropNames, out object[] propValues)
        {
            MgErr error;
            SimpleNativeDataBuffer propNamesDataBuffer = new SimpleNativeDataBuffer();
            SimpleNativeDataBuffer propValuesDataBuffer = new SimpleNativeDataBuffer();
            // Both outputs stay null on any native error.
            foundPropNames = null;
            propValues = null;
            try
            {
                propNamesDataBuffer = InflateDataBuffer(PFTypes.StringArray1D);
                propValuesDataBuffer = InflateDataBuffer(PFTypes.VariantArray1D);

                // Unlike the set call, this passes the buffer addresses so the native side can
                // replace the default arrays in place. Deflating them afterwards frees whatever it
                // put there.
                error = _getProps(refNum, groupName, dataName, flags,
                                    propNamesDataBuffer.Data, propValuesDataBuffer.Data);

                if (error.Equals(MgErr.NoError))
                {
                    var allPropNames = _marshaler.Read(propNamesDataBuffer.Data, propNamesDataBuffer.NativeType) as string[];
                    var values = _marshaler.Read(propValuesDataBuffer.Data, propValuesDataBuffer.NativeType) as NIVariant[];
                    var foundValues = new List<Object>();
                    var foundNames = new List<string>();

                    // If the names array could not be read, both outputs stay null even though the
                    // error code reports success.
                    if (allPropNames != null)
                    {
                        for (int i = 0; i < allPropNames.Length; ++i)
                        {
                            // A null propNames returns every property. Otherwise only names that
                            // appear in propNames are kept, in the order the native side returned
                            // them, with values paired to names by index.
                            if (propNames == null || propNames.FirstOrDefault(s => allPropNames[i] == s) != null)
                            {
                                foundValues.Add(values[i].Data);
                                foundNames.Add(allPropNames[i]);
                            }
                        }

                        foundPropNames = foundNames.ToArray();
                        propValues = foundValues.ToArray();
                    }
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(2411035698U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            finally
            {
                DeflateDataBuffer(propNamesDataBuffer);
                DeflateDataBuffer(propValuesDataBuffer);
            }
            return error;
        }

        /// <summary>
        /// Deletes data or group of data from the data file.
        /// </summary>
        /// <param name="filePath">The path (including filename) of the file.</param>
        /// <param name="groupName">The name of the data (or group) to delete from.</param>
        /// <param name="dataName">The name of the existing data sub-Item to delete.</param>
        public MgErr DeleteData(string filePath, string groupName, string dataName, uint flags)
        {
            MgErr error = MgErr.NoError;
            try
            {
                // Unlike the other calls, this one takes a file path rather than an open reference
                // number.
                error = _deleteData(filePath, groupName, dataName, flags);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(3039651207U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }

            return error;
        }


        /// <summary>
        /// This function renames a group or data item.
        /// </summary>
        public MgErr RenameData(uint refNum, string groupName, string dataName, string newDataName, uint flags)
        {
            MgErr error = MgErr.NoError;
            try
            {
                error = _renameData(refNum, groupName, dataName, newDataName, flags);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(4044432840U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            return error;
        }

        /// <summary>
        /// This function renames a group item.
        /// </summary>
        public MgErr RenameGroup(uint refNum, string groupName, string newGroupName, uint flags)
        {
            MgErr error = MgErr.NoError;
            try
            {
                error = _renameGroup(refNum, groupName, newGroupName, flags);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(1150116614U, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            return error;
        }

        /// <summary>
        /// Creates the native type that corresponds to a managed type.
        /// </summary>
        private NativeDataType NativeTypeFromNIType(NIType managedType)
        {
            return NativeDataType.FromNIType(managedType, _marshaler.Serializer, _marshaler.InteropLibrary);
        }

        /// <summary>
        /// Deflates a data buffer of it's native type and data.
        /// </summary>
        private static void DeflateDataBuffer(SimpleNativeDataBuffer dataBuffer)
        {
            // Default buffers have no NativeType and are skipped. Data is not checked here because
            // FreeBuffer ignores a null pointer.
            if (dataBuffer.NativeType != null)
            {
                DeflateDataBuffer(dataBuffer.NativeType.TdrPointer, dataBuffer.Data);
                // Disposed after deflating, because the deflate call uses this type's TdrPointer.
                dataBuffer.NativeType.Dispose();
            }
        }

        /// <summary>
        /// Deflate a native buffer of a given native type.
        /// This method also frees the buffer.
        /// </summary>
        /// <param name="tdrPointer">Native type of the data in the buffer.</param>
        /// <param name="buffer">The buffer data to be reclaimed.</param>
        private static void DeflateDataBuffer(TdrPointer tdrPointer, IntPtr buffer)
        {
            // The contents referenced by the buffer are released before the buffer itself, since
            // the deflate step reads the buffer to find them.
            _deflateData(tdrPointer, buffer);
            FreeBuffer(buffer);
        }

        /// <summary>
        /// Free a native buffer if it is non-NULL.
        /// </summary>
        /// <param name="buffer">The buffer data to be reclaimed.</param>
        private static void FreeBuffer(IntPtr buffer)
        {
            if(buffer != IntPtr.Zero)
            {
                // Buffers from DSNewPClr go back through the matching native dispose call, never
                // through Marshal.FreeHGlobal.
                NativeRuntimeExecutionLibrary.Instance.DSDisposePointer(buffer);
            }
        }

        /// <summary>
        /// Inflates a given NIType into a buffer filled with default data by the Native Code Generator Library
        /// on a native side.
        /// A regular IntPtr is then returned with a populated default buffer.
        /// </summary>
        private SimpleNativeDataBuffer InflateDataBuffer(NIType dataType)
        {
            SimpleNativeDataBuffer dataBuffer = new SimpleNativeDataBuffer();
            dataBuffer.NativeType = NativeTypeFromNIType(dataType);
            // The size comes from the native layout of the type, so the buffer matches what
            // NCGInflateDefaultData fills in.
            int bufferSize = NativeRuntimeExecutionLibrary.Instance.GetNativeDataSize(dataBuffer.NativeType);
            dataBuffer.Data = _dsNewPClr(new UIntPtr((ulong)bufferSize));
            // Fills the zeroed buffer with the type's default value. Every successful inflate must
            // be paired with DeflateDataBuffer.
            _inflateDefData(dataBuffer.NativeType.TdrPointer, dataBuffer.Data);
            return dataBuffer;
        }

        /// <summary>
        /// A plain value type, so copies share the same pointers. Callers reassign the whole buffer
        /// and deflate it exactly once.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SimpleNativeDataBuffer
        {
            public NativeDataType NativeType { get; set; }
            public IntPtr Data { get; set; }
        }
        
        /// <summary>
        /// All entry points use the Cdecl convention, and strings are passed as UTF-8 through
        /// Utf8Marshaler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr OpenDataDelegate([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
                                                    string filePath, [MarshalAs(UnmanagedType.I2)] short mode,
                                                    IntPtr timeStamp, out uint refNum);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CloseDataDelegate(uint refNum);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void FlushDataDelegate(uint refNum);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr WriteDataDelegate(uint refNum,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string dataName,
                                                    [MarshalAs(UnmanagedType.U4)] uint flags,
                                                    TdrPointer dataType, IntPtr data);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr ReadDataDelegate(uint refNum,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string dataName,
                                                    [MarshalAs(UnmanagedType.U4)] uint flags,
                                                    TdrPointer dataType, long index, long count, IntPtr data, out byte endOfFile, out TdrPointer dataTypeOut);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr GetDataTypeDelegate(uint refNum,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string dataName,
                                                    [MarshalAs(UnmanagedType.U4)] uint flags,
                                                    out TdrPointer dataTypeOut);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr GetDimensionDelegate(uint refNum,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string dataName,
                                                    out long count);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr ListContentsDelegate(uint refNum,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string dataName,
                                                    [MarshalAs(UnmanagedType.U4)] uint flags, IntPtr contentNames);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr SetPropertiesDelegate(uint refNum,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string dataName,
                                                    [MarshalAs(UnmanagedType.U4)] uint flags, IntPtr propNames, IntPtr propVals);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr GetPropertiesDelegate(uint refNum,
                                                     [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                     [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string dataName,
                                                     [MarshalAs(UnmanagedType.U4)] uint flags, IntPtr propNames, IntPtr propVals);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr DeleteDataDelegate([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string filePath,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string dataName, 
                                                    [MarshalAs(UnmanagedType.U4)] uint flags);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr RenameDataDelegate(uint refNum, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string dataName,
                                                            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string newDataName,
                                                            [MarshalAs(UnmanagedType.U4)] uint flags);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr RenameGroupDelegate(uint refNum, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string groupName,
                                                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string newGroupName,
                                                    [MarshalAs(UnmanagedType.U4)] uint flags);

        /// <summary>
        /// The same signature serves both default inflation and deflation of a typed native buffer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr InflateDeflateDataDelegate(TdrPointer dataType, IntPtr data);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr DSNewPClrDelegate(UIntPtr size);

        /// <summary>
        /// Double-checked initialization under a lock so that all instances share one set of
        /// delegates, loaded only once. The flag is set only after every delegate is assigned.
        /// </summary>
        private static void InitializeNativeCallDelegatesIfNeeded()
        {
            if (!_areNativeCallDelegatesInitialized)
            {
                lock (_nativeCallDelegateLock)
                {
                    if (!_areNativeCallDelegatesInitialized)
                    {
                        var lib = NativeRuntimeExecutionLibrary.Instance.NativeInstance;
                        _openData = lib.LoadFunction<OpenDataDelegate>("NCGDataOpen");
                        _closeData = lib.LoadFunction<CloseDataDelegate>("NCGDataClose");
                        _flushData = lib.LoadFunction<FlushDataDelegate>("NCGDataFlush");
                        _writeData = lib.LoadFunction<WriteDataDelegate>("NCGDataWrite");
                        _readData = lib.LoadFunction<ReadDataDelegate>("NCGDataRead");
                        _setProps = lib.LoadFunction<SetPropertiesDelegate>("NCGDataSetProperties");
                        _getProps = lib.LoadFunction<GetPropertiesDelegate>("NCGDataGetProperties");
                        _deleteData = lib.LoadFunction<DeleteDataDelegate>("NCGDataDelete");
                        _renameData = lib.LoadFunction<RenameDataDelegate>("NCGDataRename");
                        _renameGroup = lib.LoadFunction<RenameGroupDelegate>("NCGDataGroupRename");
                        _getDataType = lib.LoadFunction<GetDataTypeDelegate>("NCGDataGetDataType");
                        _getDimensionSize = lib.LoadFunction<GetDimensionDelegate>("NCGDataGetFirstDimensionSize");
                        _listContents = lib.LoadFunction<ListContentsDelegate>("NCGDataListContents");
                        _inflateDefData = lib.LoadFunction<InflateDeflateDataDelegate>("NCGInflateDefaultData");
                        _deflateData = lib.LoadFunction<InflateDeflateDataDelegate>("NCGDeflateData");
                        // Used for all native-side buffers so they can later be released with
                        // DSDisposePointer.
                        _dsNewPClr = lib.LoadFunction<DSNewPClrDelegate>("DSNewPClr");
                        // Set last, so a LoadFunction failure leaves the flag false and the next
                        // constructor tries again.
                        _areNativeCallDelegatesInitialized = true;
                    }
                }
            }
        }

        /// <summary>
        /// Static state shared by every instance. Each native entry point is resolved once per
        /// process.
        /// </summary>
        static bool _areNativeCallDelegatesInitialized = false;
        static readonly object _nativeCallDelegateLock = new object();
        private readonly NativeMarshal _marshaler;

        #region Static Event Data Callback Function Structures, Delegates, and Delegate Variables
        static OpenDataDelegate _openData;
        static FlushDataDelegate _flushData;
        static CloseDataDelegate _closeData;
        static WriteDataDelegate _writeData;
        static ReadDataDelegate _readData;
        static SetPropertiesDelegate _setProps;
        static GetPropertiesDelegate _getProps;
        static DeleteDataDelegate _deleteData;
        static RenameDataDelegate _renameData;
        static RenameGroupDelegate _renameGroup;
        static GetDataTypeDelegate _getDataType;
        static GetDimensionDelegate _getDimensionSize;
        static ListContentsDelegate _listContents;
        static InflateDeflateDataDelegate _inflateDefData;
        static InflateDeflateDataDelegate _deflateData;
        static DSNewPClrDelegate _dsNewPClr;
        #endregion
    }
    #pragma warning restore 618
}
