// Stand-in for the host framework's argument checks (NationalInstruments.Verifier).
using System;
using NationalInstruments.DataTypes;

namespace NationalInstruments
{
    /// <summary>Argument and value checks that throw when a condition fails.</summary>
    public static class Verifier
    {
        public static void VerifyArgumentIsNotNull(this object argument, string name)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void VerifyArgumentIsNotNullOrEmpty(string argument, string name)
        {
            VerifyArgumentIsNotNull(argument, name);
            if (argument.Length == 0)
            {
                throw new ArgumentException("The argument is empty.", name);
            }
        }

        public static void VerifyValueIsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new InvalidOperationException(name + " is null.");
            }
        }

        public static void VerifyArgumentIsOfType<T>(object argument, string name)
        {
            if (!(argument is T))
            {
                throw new ArgumentException("The argument is not a " + typeof(T).Name + ".", name);
            }
        }

        public static void Verify<T>(T value, bool condition, Action<string> onFailure, string message)
        {
            if (!condition)
            {
                onFailure(message);
            }
        }

        public static void VerifyTypeArgumentIsNotUnset(NIType argument, string name)
        {
            if (argument.IsUnset())
            {
                throw new ArgumentException("The type argument is unset.", name);
            }
        }
    }
}
