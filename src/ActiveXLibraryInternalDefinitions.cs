/*
 * Wraps native, COM-allocated structures that describe ActiveX type libraries and their types as
 * managed objects, and frees that native memory on Dispose or in the finalizer.
 * ActiveXLibraryInformation keeps a library struct and marshals its class array one element at a
 * time through NativeActiveXLibrary whenever ClassInformationList is read. ActiveXTypeInformation
 * copies a type-info struct from a pointer and builds its property, event and method wrappers up
 * front by stepping through contiguous native arrays. Disposing it disposes those wrappers,
 * empties the lists and then frees the three array pointers. ActiveXOmidInfo is a value record of
 * one class's identity that is compared field by field.
 */
using NationalInstruments.Core;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;

namespace NationalInstruments.NativeTarget
{
    #region Internal Definitions
    sealed class ActiveXLibraryInformation : IDisposable
    {
        /// <summary>
        /// Owns ActiveXClassInfoPtr inside this struct, which DisposeClassInformationStruct
        /// releases.
        /// </summary>
        private ActiveXLibraryInfoStruct _activeXLibraryInfo;

        internal ActiveXLibraryInformation(ActiveXLibraryInfoStruct libraryInfo)
        {
            _activeXLibraryInfo = libraryInfo;
        }

        /// <summary>
        /// Runs only when Dispose has not suppressed finalization, so the native class array is
        /// released on either path.
        /// </summary>
        ~ActiveXLibraryInformation()
        {
            DisposeClassInformationStruct();
        }

        public int NumberOfClasses
        {
            get
            {
                return _activeXLibraryInfo.NumberOfClasses;
            }
        }

        public IEnumerable<ActiveXOmidInfo> ClassInformationList
        {
            get
            {
                // Each read builds a new list, with the native class count as its capacity, so
                // callers should keep the result rather than reading the property repeatedly.
                List<ActiveXOmidInfo> classInfo = new List<ActiveXOmidInfo>(_activeXLibraryInfo.NumberOfClasses);
                for (int i = 0; i < _activeXLibraryInfo.NumberOfClasses; i++)
                {
                    // Element i is read by index from the native class array, so this must happen
                    // before Dispose frees ActiveXClassInfoPtr.
                    ActiveXOmidInfo arrayElement = NativeActiveXLibrary.Instance.MarshalActiveXOmidInfoFromPointer(_activeXLibraryInfo.ActiveXClassInfoPtr, i);
                    classInfo.Add(arrayElement);
                }

                return classInfo;
            }
        }

        public void Dispose()
        {
            DisposeClassInformationStruct();
            // Stops the finalizer from releasing the class array a second time.
            GC.SuppressFinalize(this);
        }

        private void DisposeClassInformationStruct()
        {
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _activeXLibraryInfo.ActiveXClassInfoPtr);
        }
    }

    /// <summary>
    /// Gets the type information for the different Type Libraries/TypeInfos contained in the TypeLibrary
    /// </summary>
    sealed class ActiveXTypeInformation : IDisposable
    {
        #region Constructor
        internal ActiveXTypeInformation(IntPtr typeInfoStructPointer)
        {
            // Only a copy of the struct is kept; the incoming pointer itself is not stored.
            _activeXTypeInfo = MarshalingHelper.GetMarshaledStruct<ActiveXTypeInfoStruct>(typeInfoStructPointer);
            // The lists are built here, while the array pointers inside the copied struct are
            // still valid.
            PropertyInformationList = CreatePropertyInformationList(_activeXTypeInfo);
            EventInformationList = CreateEventInformationList(_activeXTypeInfo);
            MethodInformationList = CreateMethodInformationList(_activeXTypeInfo);
        }

        ~ActiveXTypeInformation()
        {
            Dispose(false);
        }
        #endregion

        #region Private Fields
        private ActiveXTypeInfoStruct _activeXTypeInfo;
        #endregion

        #region Internal Properties
        internal IEnumerable<PropertyInformation> PropertyInformationList { get; private set; }

        internal IEnumerable<MethodInformation> MethodInformationList { get; private set; }

        internal IEnumerable<EventInformation> EventInformationList { get; private set; }
        #endregion

        #region IDispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With isDispose false (finalizer path) the wrapper objects are left alone, because other
        /// finalizable objects may already have been finalized; only the native arrays are freed.
        /// </summary>
        private void Dispose(bool isDispose)
        {
            if (isDispose)
            {
                foreach (EventInformation eventInfo in EventInformationList)
                {
                    eventInfo.Dispose();
                }
                foreach (PropertyInformation propertyInfo in PropertyInformationList)
                {
                    propertyInfo.Dispose();
                }
                foreach (MethodInformation methodInfo in MethodInformationList)
                {
                    methodInfo.Dispose();
                }
            }

            // Replacing the lists with empty sequences makes a repeated Dispose loop over nothing
            // instead of disposing the same wrappers again.
            EventInformationList = Enumerable.Empty<EventInformation>();
            PropertyInformationList = Enumerable.Empty<PropertyInformation>();
            MethodInformationList = Enumerable.Empty<MethodInformation>();

            // Free Marshaled Structure.
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _activeXTypeInfo.EventStruct);
            // The arrays are freed only after the wrappers built from them have been disposed and
            // the lists cleared.
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _activeXTypeInfo.MethodStruct);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _activeXTypeInfo.PropertyStruct);
        }
        #endregion

        #region Private Methods
        private List<PropertyInformation> CreatePropertyInformationList(ActiveXTypeInfoStruct activeXTypeInfo)
        {
            var propertyInfoList = new List<PropertyInformation>(activeXTypeInfo.NumberOfProperties);
            for (int i = 0; i < activeXTypeInfo.NumberOfProperties; i++)
            {
                // Element i starts at the base pointer plus i times the marshaled struct size; for
                // example, with a 24-byte struct, element 2 starts 48 bytes in. A count of zero
                // reads no memory and returns an empty list.
                IntPtr propertyStructPtr = IntPtr.Add(activeXTypeInfo.PropertyStruct, (i * Marshal.SizeOf(typeof(PropertyStruct))));
                propertyInfoList.Add(new PropertyInformation(propertyStructPtr));
            }

            return propertyInfoList;
        }

        private List<MethodInformation> CreateMethodInformationList(ActiveXTypeInfoStruct activeXTypeInfo)
        {
            var methodInfoList = new List<MethodInformation>(activeXTypeInfo.NumberOfMethods);
            for (int i = 0; i < activeXTypeInfo.NumberOfMethods; i++)
            {
                // Uses the same offset arithmetic with MethodStruct's size, so the native array
                // must hold structs laid out exactly as MethodStruct.
                IntPtr methodStructPtr = IntPtr.Add(activeXTypeInfo.MethodStruct, (i * Marshal.SizeOf(typeof(MethodStruct))));
                methodInfoList.Add(new MethodInformation(methodStructPtr));
            }
            return methodInfoList;
        }

        private List<EventInformation> CreateEventInformationList(ActiveXTypeInfoStruct activeXTypeInfo)
        {
            var eventInfoList = new List<EventInformation>(activeXTypeInfo.NumberOfEvents);
            for (int i = 0; i < activeXTypeInfo.NumberOfEvents; i++)
            {
                // Uses the same offset arithmetic with EventStruct's size.
                IntPtr eventStructPtr = IntPtr.Add(activeXTypeInfo.EventStruct, (i * Marshal.SizeOf(typeof(EventStruct))));
                eventInfoList.Add(new EventInformation(eventStructPtr));
            }
            return eventInfoList;
        }
        #endregion
    }

    /// <summary>
    /// Equality and the hash both leave out ImplementedInterfaces, so two values that differ only
    /// in their implemented interfaces compare equal and share a hash.
    /// </summary>
    struct ActiveXOmidInfo
    {
        public string ClassName { get; set; }
        public string LibraryName { get; set; }
        public Guid TypeLibraryGuid { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public Guid InterfaceGuid { get; set; }
        public Guid CoClassGuid { get; set; }
        public IEnumerable<Guid> ImplementedInterfaces { get; set; }

        // As we're simply storing a set of passed-in properties, string comparison should be culture invariant.
        #region Object overrides

        public override bool Equals(object obj)
        {
            // Returns false for null or for any boxed value of another type.
            return obj is ActiveXOmidInfo && Equals((ActiveXOmidInfo)obj);
        }

        public bool Equals(ActiveXOmidInfo other)
        {
            // string.Equals here is ordinal, and two null names count as equal.
            return string.Equals(ClassName, other.ClassName)
                    && string.Equals(LibraryName, other.LibraryName)
                    && TypeLibraryGuid.Equals(other.TypeLibraryGuid)
                    && MajorVersion == other.MajorVersion
                    && MinorVersion == other.MinorVersion
                    && InterfaceGuid.Equals(other.InterfaceGuid)
                    && CoClassGuid.Equals(other.CoClassGuid);
        }

        public static bool operator ==(ActiveXOmidInfo first, ActiveXOmidInfo second)
        {
            return (first.Equals(second));
        }

        public static bool operator !=(ActiveXOmidInfo first, ActiveXOmidInfo second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            // A null name hashes as 0, which matches Equals treating two nulls as equal.
            int hash = HashCodeHelper.CombineHashCodes((ClassName != null ? ClassName.GetHashCode() : 0),
                                                       (LibraryName != null ? LibraryName.GetHashCode() : 0));
            hash = HashCodeHelper.CombineHashCodes(hash, TypeLibraryGuid.GetHashCode());
            hash = HashCodeHelper.CombineHashCodes(hash, MajorVersion);
            hash = HashCodeHelper.CombineHashCodes(hash, MinorVersion);
            hash = HashCodeHelper.CombineHashCodes(hash, InterfaceGuid.GetHashCode());
            return HashCodeHelper.CombineHashCodes(hash, CoClassGuid.GetHashCode());
        }
        #endregion
    }
    #endregion
}
