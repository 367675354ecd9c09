// Stand-in for the runtime engine's managed wrapper: which build of the engine library to load.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Which build of the runtime engine library a wrapper loads.</summary>
    public enum NCGLibraryKind
    {
        /// <summary>The build the host finds at run time.</summary>
        NotHardcoded,

        /// <summary>The 2.0 build of the engine library.</summary>
        NCGv20,
    }
}
