using System;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>Provides information for a private data field used in DFIR.</summary>
    public class PrivateDataFieldInfo
    {
        /// <param name="typeFunc">A function that takes an <see cref="NITypeFactory"/> and returns the <see cref="NIType"/> for the field. Used for construction of the private data owner.</param>
        /// <param name="getterFunc">A function that takes a <see cref="NativeTimedLoopPrivateData"/> and returns the value of the field.</param>
        /// <param name="setterFunc">A function that takes a <see cref="NativeTimedLoopPrivateData"/> and a value and sets the value of the field.</param>
        public PrivateDataFieldInfo(
            Func<NITypeFactory, NIType> typeFunc,
            Func<NativeTimedLoopPrivateData, object> getterFunc,
            Action<NativeTimedLoopPrivateData, object> setterFunc)
        {
            // All three delegates are stored without null checks; a null one only fails when it is
            // invoked.
            TypeFunc = typeFunc;
            GetterFunc = getterFunc;
            SetterFunc = setterFunc;
        }

        /// <summary>
        /// Gets a function to get a type used for construction of private data owners.
        /// </summary>
        public Func<NITypeFactory, NIType> TypeFunc { get; private set; }

        /// <summary>
        /// Gets a function to get the value of the private data type.
        /// </summary>
        public Func<NativeTimedLoopPrivateData, object> GetterFunc { get; private set; }

        /// <summary>
        /// Gets a function to set the value of the private data type.
        /// </summary>
        public Action<NativeTimedLoopPrivateData, object> SetterFunc { get; private set; }
    }
}
