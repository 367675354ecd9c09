using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// This class provides a managed representation of ActiveX event descriptions. 
    /// </summary>
    internal sealed class EventInformation : IDisposable
    {
        /// <summary>
        /// Copy of the native struct. The string pointers and parameter array pointer inside it are
        /// owned by this object and freed in Dispose.
        /// </summary>
        private EventStruct _eventStruct;
        internal EventInformation(IntPtr eventInformationStructPointer)
        {
            _eventStruct = eventInformationStructPointer.GetMarshaledStruct<EventStruct>();
            // CreateEventParameterInformation reads NumberOfParameters, which comes from
            // _eventStruct, so the struct must be assigned on the line above first.
            ParameterInformationList = CreateEventParameterInformation(_eventStruct);
        }

        /// <summary>
        /// Finalizes the event information.
        /// </summary>
        ~EventInformation()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the event code of the event.
        /// </summary>
        internal int EventCode
        {
            get
            {
                return _eventStruct.EventCode;
            }
        }

        /// <summary>
        /// Gets if the event is a filter event.
        /// </summary>
        internal bool IsFilterEvent
        {
            get
            {
                return _eventStruct.IsFilterEvent;
            }
        }

        /// <summary>
        /// Gets the number of parameters for the event.
        /// </summary>
        internal int NumberOfParameters
        {
            get
            {
                return _eventStruct.NumberOfParameters;
            }
        }

        /// <summary>
        /// Gets the parameter info of the event
        /// </summary>
        internal IEnumerable<ParameterInformation> ParameterInformationList{get; private set;}

        /// <summary>
        /// Gets the help description of the event.
        /// </summary>
        internal string HelpDescription
        {
            get
            {
                return Marshal.PtrToStringAnsi(_eventStruct.HelpDescription);
            }
        }

        /// <summary>
        /// Gets the Method DataBase name of the event.
        /// </summary>
        internal string DataName
        {
            get
            {
                return Marshal.PtrToStringAnsi(_eventStruct.DataName);
            }
        }

        /// <summary>
        /// Gets the short name of the event.
        /// </summary>
        internal string ShortName
        {
            get
            {
                return Marshal.PtrToStringAnsi(_eventStruct.ShortName);
            }
        }

        /// <summary>
        /// Gets the long name of the event.
        /// </summary>
        internal string LongName
        {
            get
            {
                return Marshal.PtrToStringAnsi(_eventStruct.LongName);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDispose)
        {
            if (isDispose)
            {
                // Only an explicit Dispose disposes the parameter objects. The finalizer path
                // skips them and frees only the native strings and the array below.
                foreach (var parameter in ParameterInformationList)
                {
                    parameter.Dispose();
                }
            }
            // After disposal the list is empty, and the string properties return null, because
            // PtrToStringAnsi returns null for a zero pointer. A second Dispose finds nothing left
            // to free.
            ParameterInformationList = Enumerable.Empty<ParameterInformation>();

            MarshalingHelper.FreeComAllocationAndSetToZero(ref _eventStruct.HelpDescription);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _eventStruct.DataName);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _eventStruct.LongName);
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _eventStruct.ShortName);
            // Freed only after the parameters built from its elements have been disposed.
            MarshalingHelper.FreeComAllocationAndSetToZero(ref _eventStruct.ParameterStructArrayPointer);
        }

        private List<ParameterInformation> CreateEventParameterInformation(EventStruct eventStruct)
        {
            // The capacity comes from the property, which reads the same struct field that bounds
            // the loop below.
            var paramInfoList = new List<ParameterInformation>(NumberOfParameters);

            for (int i = 0; i < eventStruct.NumberOfParameters; i++)
            {
                // Element i lies at i times the marshaled ParameterStruct size. With a 40-byte
                // struct, for example, i = 2 is at base + 80.
                var parameterInformationStructPointer = IntPtr.Add(eventStruct.ParameterStructArrayPointer, i * Marshal.SizeOf(typeof(ParameterStruct)));
                paramInfoList.Add(new ParameterInformation(parameterInformationStructPointer));
            }

            return paramInfoList;
        }
    }
}
