using System;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Delegate that accpets a native method NIType and allows a user to extend how this type is checked
    /// for validity.
    /// </summary>
    /// <param name="nativeMethodType"><see cref="NIType"/> that contains information about a given
    /// native method.</param>
    /// <returns>boolean that signifies if this native method NIType should be checked or not.</returns>
    public delegate bool ShouldCheckIfNativeMethodTypeIsLoadable(NIType nativeMethodType);
}
