// Stand-in for the runtime engine's managed wrapper: turns an error code into an exception.
using NationalInstruments.Core;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Helpers for <see cref="MgErr"/>.</summary>
    public static class MgErrExtensions
    {
        /// <summary>Throws <see cref="NIErrorException"/> for any code but success.</summary>
        public static void ThrowIfError(this MgErr error, string functionName)
        {
            if (error != MgErr.NoError)
            {
                throw new NIErrorException((int)error, functionName);
            }
        }
    }
}
