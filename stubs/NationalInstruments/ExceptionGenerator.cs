// Stand-in for the host framework's exception factories that Verifier.Verify takes.
using System;

namespace NationalInstruments
{
    /// <summary>Throws the exception a failed check asks for.</summary>
    public static class ExceptionGenerator
    {
        public static void InvalidOperation(string message) => throw new InvalidOperationException(message);

        public static void InvalidState(string message) => throw new InvalidOperationException(message);

        public static void Argument(string message) => throw new ArgumentException(message);
    }
}
